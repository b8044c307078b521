-- 쿠폰: 쿠폰 리스트, 상세, 코인으로 교환, 가맹점에서 사용 (비밀번호, 비콘), 마이쿠폰, 쿠폰 내역
DELIMITER $$

-- 쿠폰 리스트 (가맹점의 쿠폰). available 'Y': 지금 받을 수 있는 것만 (코인 충분, 수량 남음, 기간 안)
-- 검색어가 있으면 쿠폰 제목이나 가맹점 이름에 든 것만
-- sort: '' / distance 가까운 순, coin 코인 적은 순, new 최근 등록 순
DROP PROCEDURE IF EXISTS Usp_Web_Get_Coupon_List$$
CREATE PROCEDURE Usp_Web_Get_Coupon_List(IN p_u_idx INT, IN p_latitude VARCHAR(20), IN p_longitude VARCHAR(20),
    IN p_coupon_category VARCHAR(20), IN p_sort VARCHAR(20), IN p_available VARCHAR(1),
    IN p_searchText VARCHAR(100), IN p_page INT, OUT p_totalpage INT)
BEGIN
    DECLARE v_coin INT;
    DECLARE v_lat DOUBLE;
    DECLARE v_lon DOUBLE;
    DECLARE v_offset INT;
    SET v_coin = COALESCE((SELECT coin FROM userinfo WHERE u_idx = p_u_idx), 0);
    SET v_lat = fn_position(p_latitude);
    SET v_lon = fn_position(p_longitude);
    SET v_offset = (GREATEST(COALESCE(p_page, 1), 1) - 1) * 10;

    DROP TEMPORARY TABLE IF EXISTS tmp_coupon_list;
    CREATE TEMPORARY TABLE tmp_coupon_list AS
    SELECT m.coupon_master_idx, m.shop_idx, s.shop_name, s.shop_logo, m.coupon_title, m.coupon_category, m.coupon_contents,
           m.coupon_image, m.coupon_coin, m.start_date, m.end_date, m.valid_days, m.total_count,
           CAST(m.total_count - m.issued_count AS SIGNED) AS remain_count, m.regdate,
           COALESCE(ROUND(fn_distance(v_lat, v_lon, s.latitude, s.longitude), 2), 0) AS distance,
           CASE WHEN v_coin >= m.coupon_coin AND m.issued_count < m.total_count
                     AND NOW() BETWEEN m.start_date AND m.end_date THEN 'Y' ELSE 'N' END AS available
    FROM coupon_master m
    JOIN shop s ON s.shop_idx = m.shop_idx
    WHERE (COALESCE(p_coupon_category, '') = '' OR m.coupon_category = p_coupon_category)
      AND (COALESCE(p_searchText, '') = '' OR m.coupon_title LIKE CONCAT('%', p_searchText, '%')
           OR s.shop_name LIKE CONCAT('%', p_searchText, '%'));

    IF p_available = 'Y' THEN
        DELETE FROM tmp_coupon_list WHERE available = 'N';
    END IF;

    SET p_totalpage = (SELECT CEIL(COUNT(*) / 10) FROM tmp_coupon_list);

    SELECT * FROM tmp_coupon_list
    ORDER BY CASE WHEN p_sort = 'coin' THEN coupon_coin ELSE 0 END,
             CASE WHEN p_sort = 'new' THEN regdate END DESC,
             distance, coupon_master_idx DESC
    LIMIT 10 OFFSET v_offset;

    DROP TEMPORARY TABLE tmp_coupon_list;
END$$

-- 쿠폰 상세 (가맹점 쿠폰 한 개)
DROP PROCEDURE IF EXISTS Usp_Web_Get_Coupon_Detail$$
CREATE PROCEDURE Usp_Web_Get_Coupon_Detail(IN p_coupon_master_idx INT)
BEGIN
    SELECT m.coupon_master_idx, m.shop_idx, s.shop_name, s.shop_logo, s.shop_addr, s.shop_tel, s.latitude, s.longitude,
           m.coupon_title, m.coupon_category, m.coupon_contents, m.coupon_image, m.coupon_coin,
           m.start_date, m.end_date, m.valid_days, m.total_count, CAST(m.total_count - m.issued_count AS SIGNED) AS remain_count
    FROM coupon_master m
    JOIN shop s ON s.shop_idx = m.shop_idx
    WHERE m.coupon_master_idx = p_coupon_master_idx;
END$$

-- 마이쿠폰 상세 (회원이 받은 쿠폰 한 개). usable: 지금 쓸 수 있으면 'Y'
DROP PROCEDURE IF EXISTS Usp_Web_Get_MyCoupon_Detail$$
CREATE PROCEDURE Usp_Web_Get_MyCoupon_Detail(IN p_coupon_idx INT)
BEGIN
    SELECT c.coupon_idx, c.coupon_master_idx, c.u_idx, c.shop_idx, s.shop_name, s.shop_logo, s.shop_addr, s.shop_tel,
           m.coupon_title, m.coupon_category, m.coupon_contents, m.coupon_image, m.coupon_coin,
           c.exchange_date, c.expire_date, c.use_yn, c.use_date,
           CASE WHEN c.use_yn = 'N' AND c.expire_date >= NOW() THEN 'Y' ELSE 'N' END AS usable
    FROM coupon c
    JOIN coupon_master m ON m.coupon_master_idx = c.coupon_master_idx
    JOIN shop s ON s.shop_idx = c.shop_idx
    WHERE c.coupon_idx = p_coupon_idx AND c.del_yn = 'N';
END$$

-- 쿠폰 교환: 쿠폰 가격만큼 코인을 쓰고 쿠폰 한 장 (유효기간 valid_days 일)
-- -60001 회원 없음, -70006 없는 쿠폰 / 수량 없음 / 기간 아님, -70004 코인 부족
DROP PROCEDURE IF EXISTS Usp_Web_Set_Coupon_Exchange$$
CREATE PROCEDURE Usp_Web_Set_Coupon_Exchange(IN p_u_idx INT, IN p_coupon_master_idx INT, OUT p_coupon_idx INT, OUT p_result INT)
proc: BEGIN
    DECLARE v_coin INT;
    DECLARE v_price INT;
    DECLARE v_shop_idx INT;
    DECLARE v_valid_days INT;
    DECLARE v_ok INT DEFAULT 0;
    SET p_coupon_idx = 0;

    START TRANSACTION;
    SELECT coin INTO v_coin FROM userinfo WHERE u_idx = p_u_idx FOR UPDATE;
    SELECT coupon_coin, shop_idx, valid_days,
           (issued_count < total_count AND NOW() BETWEEN start_date AND end_date)
      INTO v_price, v_shop_idx, v_valid_days, v_ok
      FROM coupon_master WHERE coupon_master_idx = p_coupon_master_idx FOR UPDATE;

    IF v_coin IS NULL THEN ROLLBACK; SET p_result = -60001; LEAVE proc; END IF;
    IF v_price IS NULL OR NOT v_ok THEN ROLLBACK; SET p_result = -70006; LEAVE proc; END IF;
    IF v_coin < v_price THEN ROLLBACK; SET p_result = -70004; LEAVE proc; END IF;

    UPDATE coupon_master SET issued_count = issued_count + 1 WHERE coupon_master_idx = p_coupon_master_idx;
    UPDATE userinfo SET coin = coin - v_price WHERE u_idx = p_u_idx;
    INSERT INTO coupon (coupon_master_idx, u_idx, shop_idx, exchange_date, expire_date)
    VALUES (p_coupon_master_idx, p_u_idx, v_shop_idx, NOW(), NOW() + INTERVAL v_valid_days DAY);
    SET p_coupon_idx = LAST_INSERT_ID();
    INSERT INTO history_coin (u_idx, shop_idx, coin, kind, ref_idx) VALUES (p_u_idx, v_shop_idx, -v_price, 'coupon', p_coupon_idx);
    INSERT INTO history_coupon (u_idx, coupon_idx, kind) VALUES (p_u_idx, p_coupon_idx, 'exchange');
    COMMIT;
    SET p_result = 1;
END$$

-- 회원 자신의, 쓰지 않은, 지우지 않은, 만료되지 않은 그 가맹점 쿠폰인지
DROP FUNCTION IF EXISTS fn_coupon_usable$$
CREATE FUNCTION fn_coupon_usable(p_coupon_idx INT, p_u_idx INT, p_shop_idx INT) RETURNS INT NOT DETERMINISTIC READS SQL DATA
BEGIN
    RETURN EXISTS (SELECT 1 FROM coupon WHERE coupon_idx = p_coupon_idx AND u_idx = p_u_idx AND shop_idx = p_shop_idx
                   AND use_yn = 'N' AND del_yn = 'N' AND expire_date >= NOW());
END$$

-- 쿠폰 사용 공통: 쓸 수 있는 쿠폰(fn_coupon_usable)을 사용 처리하고 그 행을 돌려준다.
-- -70007 사용할 수 없는 쿠폰 (호출하는 쪽이 가맹점 확인을 마친 뒤 부른다)
DROP PROCEDURE IF EXISTS Usp_Coupon_Use$$
CREATE PROCEDURE Usp_Coupon_Use(IN p_u_idx INT, IN p_coupon_idx INT, IN p_shop_idx INT, OUT p_result INT)
proc: BEGIN
    START TRANSACTION;
    UPDATE coupon SET use_yn = 'Y', use_date = NOW()
    WHERE coupon_idx = p_coupon_idx AND fn_coupon_usable(p_coupon_idx, p_u_idx, p_shop_idx);
    IF ROW_COUNT() = 0 THEN ROLLBACK; SET p_result = -70007; LEAVE proc; END IF;
    INSERT INTO history_coupon (u_idx, coupon_idx, kind) VALUES (p_u_idx, p_coupon_idx, 'use');
    COMMIT;
    SET p_result = 1;
    CALL Usp_Web_Get_MyCoupon_Detail(p_coupon_idx);
END$$

-- 쿠폰 사용 (가맹점 비밀번호). -70007 쓸 수 없는 쿠폰, -70005 비밀번호 불일치
DROP PROCEDURE IF EXISTS Usp_Web_Set_Coupon_Use_Password$$
CREATE PROCEDURE Usp_Web_Set_Coupon_Use_Password(IN p_u_idx INT, IN p_coupon_idx INT, IN p_shop_idx INT, IN p_pwd VARCHAR(100), OUT p_result INT)
proc: BEGIN
    IF NOT fn_coupon_usable(p_coupon_idx, p_u_idx, p_shop_idx) THEN SET p_result = -70007; LEAVE proc; END IF;
    IF NOT EXISTS (SELECT 1 FROM shop WHERE shop_idx = p_shop_idx AND shop_pwd = SHA2(COALESCE(p_pwd, ''), 256)) THEN
        SET p_result = -70005; LEAVE proc;
    END IF;
    CALL Usp_Coupon_Use(p_u_idx, p_coupon_idx, p_shop_idx, p_result);
END$$

-- 쿠폰 사용 (가맹점 비콘). -70007 쓸 수 없는 쿠폰, -70001 그 가맹점의 비콘이 아님
DROP PROCEDURE IF EXISTS Usp_Web_Set_Coupon_Use_Beacon$$
CREATE PROCEDURE Usp_Web_Set_Coupon_Use_Beacon(IN p_u_idx INT, IN p_coupon_idx INT, IN p_shop_idx INT,
    IN p_beacon_uuid VARCHAR(50), IN p_beacon_major VARCHAR(10), IN p_beacon_minor VARCHAR(10), OUT p_result INT)
proc: BEGIN
    IF NOT fn_coupon_usable(p_coupon_idx, p_u_idx, p_shop_idx) THEN SET p_result = -70007; LEAVE proc; END IF;
    IF NOT EXISTS (SELECT 1 FROM beacon WHERE shop_idx = p_shop_idx AND beacon_uuid = p_beacon_uuid
                   AND major = p_beacon_major AND minor = p_beacon_minor) THEN
        SET p_result = -70001; LEAVE proc;
    END IF;
    CALL Usp_Coupon_Use(p_u_idx, p_coupon_idx, p_shop_idx, p_result);
END$$

-- 마이쿠폰 리스트 (지우지 않은 쿠폰, 쓸 수 있는 것 먼저)
DROP PROCEDURE IF EXISTS Usp_Web_Get_MyCoupon_List$$
CREATE PROCEDURE Usp_Web_Get_MyCoupon_List(IN p_u_idx INT, IN p_category VARCHAR(20), IN p_page INT, OUT p_totalpage INT)
BEGIN
    DECLARE v_offset INT;
    SET v_offset = (GREATEST(COALESCE(p_page, 1), 1) - 1) * 10;
    SET p_totalpage = (SELECT CEIL(COUNT(*) / 10) FROM coupon c JOIN coupon_master m ON m.coupon_master_idx = c.coupon_master_idx
                       WHERE c.u_idx = p_u_idx AND c.del_yn = 'N'
                         AND (COALESCE(p_category, '') = '' OR m.coupon_category = p_category));
    SELECT c.coupon_idx, c.coupon_master_idx, c.shop_idx, s.shop_name, s.shop_logo,
           m.coupon_title, m.coupon_category, m.coupon_image, m.coupon_coin,
           c.exchange_date, c.expire_date, c.use_yn, c.use_date,
           CASE WHEN c.use_yn = 'N' AND c.expire_date >= NOW() THEN 'Y' ELSE 'N' END AS usable
    FROM coupon c
    JOIN coupon_master m ON m.coupon_master_idx = c.coupon_master_idx
    JOIN shop s ON s.shop_idx = c.shop_idx
    WHERE c.u_idx = p_u_idx AND c.del_yn = 'N'
      AND (COALESCE(p_category, '') = '' OR m.coupon_category = p_category)
    ORDER BY usable DESC, c.coupon_idx DESC
    LIMIT 10 OFFSET v_offset;
END$$

-- 마이쿠폰 삭제: 사용했거나 만료된 쿠폰을 목록에서 지운다
DROP PROCEDURE IF EXISTS Usp_Web_Set_MyCoupon_Delete$$
CREATE PROCEDURE Usp_Web_Set_MyCoupon_Delete(IN p_u_idx INT, OUT p_result INT)
BEGIN
    UPDATE coupon SET del_yn = 'Y'
    WHERE u_idx = p_u_idx AND del_yn = 'N' AND (use_yn = 'Y' OR expire_date < NOW());
    SET p_result = 1;
END$$

-- 쿠폰 내역 (교환, 사용)
DROP PROCEDURE IF EXISTS Usp_Web_Get_History_Coupon_List$$
CREATE PROCEDURE Usp_Web_Get_History_Coupon_List(IN p_u_idx INT, IN p_page INT, OUT p_totalpage INT)
BEGIN
    DECLARE v_offset INT;
    SET v_offset = (GREATEST(COALESCE(p_page, 1), 1) - 1) * 10;
    SET p_totalpage = (SELECT CEIL(COUNT(*) / 10) FROM history_coupon WHERE u_idx = p_u_idx AND del_yn = 'N');
    SELECT h.history_idx, h.kind, h.regdate, h.coupon_idx, c.coupon_master_idx, c.shop_idx, s.shop_name,
           m.coupon_title, m.coupon_category, m.coupon_coin
    FROM history_coupon h
    JOIN coupon c ON c.coupon_idx = h.coupon_idx
    JOIN coupon_master m ON m.coupon_master_idx = c.coupon_master_idx
    JOIN shop s ON s.shop_idx = c.shop_idx
    WHERE h.u_idx = p_u_idx AND h.del_yn = 'N'
    ORDER BY h.history_idx DESC
    LIMIT 10 OFFSET v_offset;
END$$

-- 쿠폰 내역 삭제 (history_idx: 콤마 구분). -70012 빈 목록
DROP PROCEDURE IF EXISTS Usp_Web_Set_History_Coupon_Delete$$
CREATE PROCEDURE Usp_Web_Set_History_Coupon_Delete(IN p_u_idx INT, IN p_history_idx VARCHAR(4000), OUT p_result INT)
proc: BEGIN
    DECLARE v_list VARCHAR(4000);
    SET v_list = REPLACE(COALESCE(p_history_idx, ''), ' ', '');
    IF v_list = '' THEN SET p_result = -70012; LEAVE proc; END IF;
    UPDATE history_coupon SET del_yn = 'Y'
    WHERE u_idx = p_u_idx AND FIND_IN_SET(history_idx, v_list) > 0;
    SET p_result = 1;
END$$

DELIMITER ;
