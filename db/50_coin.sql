-- 코인: min -> 코인 교환, 코인 사용, 교환 가능/불가 리스트, min, 코인 내역
DELIMITER $$

-- min 을 가맹점 비율(min_per_coin)로 코인 교환. 코인 한 개에 드는 min 만 쓴다.
DROP PROCEDURE IF EXISTS Usp_Web_Set_Coin_Exchange$$
CREATE PROCEDURE Usp_Web_Set_Coin_Exchange(IN p_u_idx INT, IN p_shop_idx INT, IN p_setMin INT,
    OUT p_exchangeCoin INT, OUT p_totalCoin INT, OUT p_result INT)
proc: BEGIN
    DECLARE v_rate INT;
    DECLARE v_min INT;
    DECLARE v_use_min INT;
    SET p_exchangeCoin = 0;
    SET p_totalCoin = (SELECT coin FROM userinfo WHERE u_idx = p_u_idx);
    SET v_rate = (SELECT min_per_coin FROM shop WHERE shop_idx = p_shop_idx);
    SET v_min = COALESCE((SELECT `min` FROM user_min WHERE u_idx = p_u_idx AND shop_idx = p_shop_idx), 0);
    IF p_totalCoin IS NULL THEN SET p_result = -60001; LEAVE proc; END IF;
    IF v_rate IS NULL THEN SET p_result = -70001; LEAVE proc; END IF;
    IF p_setMin IS NULL OR p_setMin <= 0 THEN SET p_result = -70012; LEAVE proc; END IF;
    IF p_setMin > v_min OR p_setMin < v_rate THEN SET p_result = -70003; LEAVE proc; END IF;

    SET p_exchangeCoin = FLOOR(p_setMin / v_rate);
    SET v_use_min = p_exchangeCoin * v_rate;
    START TRANSACTION;
    UPDATE user_min SET `min` = `min` - v_use_min, acc_coin = acc_coin + p_exchangeCoin WHERE u_idx = p_u_idx AND shop_idx = p_shop_idx;
    UPDATE userinfo SET `min` = `min` - v_use_min, coin = coin + p_exchangeCoin WHERE u_idx = p_u_idx;
    INSERT INTO history_min (u_idx, shop_idx, `min`, kind) VALUES (p_u_idx, p_shop_idx, -v_use_min, 'exchange');
    INSERT INTO history_coin (u_idx, shop_idx, coin, kind) VALUES (p_u_idx, p_shop_idx, p_exchangeCoin, 'exchange');
    COMMIT;
    SET p_totalCoin = (SELECT coin FROM userinfo WHERE u_idx = p_u_idx);
    SET p_result = 1;
END$$

-- 가맹점별 min: 코인 한 개(min_per_coin)에 닿는 가맹점 (교환 가능)
DROP PROCEDURE IF EXISTS usp_Web_Get_ExchangeableCoin_List$$
CREATE PROCEDURE usp_Web_Get_ExchangeableCoin_List(IN p_u_idx INT, IN p_page INT, OUT p_totalpage INT)
BEGIN
    DECLARE v_offset INT DEFAULT (GREATEST(COALESCE(p_page, 1), 1) - 1) * 10;
    SET p_totalpage = (SELECT CEIL(COUNT(*) / 10) FROM user_min um JOIN shop s ON s.shop_idx = um.shop_idx
                       WHERE um.u_idx = p_u_idx AND um.`min` >= s.min_per_coin);
    SELECT s.shop_idx, s.shop_name, s.shop_logo, um.`min`, s.min_per_coin,
           um.`min` DIV s.min_per_coin AS exchangeCoin, um.acc_coin
    FROM user_min um JOIN shop s ON s.shop_idx = um.shop_idx
    WHERE um.u_idx = p_u_idx AND um.`min` >= s.min_per_coin
    ORDER BY um.`min` DESC, s.shop_idx
    LIMIT 10 OFFSET v_offset;
END$$

-- 가맹점별 min: 코인 한 개에 못 미치는 가맹점 (교환 불가, min 이 남은 곳만)
DROP PROCEDURE IF EXISTS usp_Web_Get_NonExchangeableCoin_List$$
CREATE PROCEDURE usp_Web_Get_NonExchangeableCoin_List(IN p_u_idx INT, IN p_page INT, OUT p_totalpage INT)
BEGIN
    DECLARE v_offset INT DEFAULT (GREATEST(COALESCE(p_page, 1), 1) - 1) * 10;
    SET p_totalpage = (SELECT CEIL(COUNT(*) / 10) FROM user_min um JOIN shop s ON s.shop_idx = um.shop_idx
                       WHERE um.u_idx = p_u_idx AND um.`min` > 0 AND um.`min` < s.min_per_coin);
    SELECT s.shop_idx, s.shop_name, s.shop_logo, um.`min`, s.min_per_coin,
           s.min_per_coin - um.`min` AS needMin, um.acc_coin
    FROM user_min um JOIN shop s ON s.shop_idx = um.shop_idx
    WHERE um.u_idx = p_u_idx AND um.`min` > 0 AND um.`min` < s.min_per_coin
    ORDER BY um.`min` DESC, s.shop_idx
    LIMIT 10 OFFSET v_offset;
END$$

-- 한 가맹점에서의 min 이동 (체류 +, 교환 -), 최근 순. 두 내역 화면이 같이 쓴다.
DROP PROCEDURE IF EXISTS usp_Coin_Shop_History$$
CREATE PROCEDURE usp_Coin_Shop_History(IN p_u_idx INT, IN p_shop_idx INT, IN p_page INT, OUT p_totalpage INT)
BEGIN
    DECLARE v_offset INT DEFAULT (GREATEST(COALESCE(p_page, 1), 1) - 1) * 10;
    SET p_totalpage = (SELECT CEIL(COUNT(*) / 10) FROM history_min
                       WHERE u_idx = p_u_idx AND shop_idx = p_shop_idx AND del_yn = 'N');
    SELECT h.history_idx, h.shop_idx, s.shop_name, h.`min`, h.kind, h.regdate
    FROM history_min h JOIN shop s ON s.shop_idx = h.shop_idx
    WHERE h.u_idx = p_u_idx AND h.shop_idx = p_shop_idx AND h.del_yn = 'N'
    ORDER BY h.history_idx DESC
    LIMIT 10 OFFSET v_offset;
END$$

DROP PROCEDURE IF EXISTS usp_Web_Get_ExchangeableCoin_History$$
CREATE PROCEDURE usp_Web_Get_ExchangeableCoin_History(IN p_u_idx INT, IN p_shop_idx INT, IN p_page INT, OUT p_totalpage INT)
BEGIN
    CALL usp_Coin_Shop_History(p_u_idx, p_shop_idx, p_page, p_totalpage);
END$$

DROP PROCEDURE IF EXISTS usp_Web_Get_NonExchangeableCoin_History$$
CREATE PROCEDURE usp_Web_Get_NonExchangeableCoin_History(IN p_u_idx INT, IN p_shop_idx INT, IN p_page INT, OUT p_totalpage INT)
BEGIN
    CALL usp_Coin_Shop_History(p_u_idx, p_shop_idx, p_page, p_totalpage);
END$$

-- 가맹점에서 코인 사용 (비밀번호, 비콘 확인 뒤): 코인 차감, history_coin 'use'
DROP PROCEDURE IF EXISTS usp_Coin_Use$$
CREATE PROCEDURE usp_Coin_Use(IN p_u_idx INT, IN p_shop_idx INT, IN p_setCoin INT, OUT p_totalCoin INT, OUT p_result INT)
BEGIN
    START TRANSACTION;
    UPDATE userinfo SET coin = coin - p_setCoin WHERE u_idx = p_u_idx AND coin >= p_setCoin;
    IF ROW_COUNT() = 0 THEN
        ROLLBACK;
        SET p_result = -70004;
    ELSE
        INSERT INTO history_coin (u_idx, shop_idx, coin, kind) VALUES (p_u_idx, p_shop_idx, -p_setCoin, 'use');
        COMMIT;
        SET p_result = 1;
    END IF;
    SET p_totalCoin = (SELECT coin FROM userinfo WHERE u_idx = p_u_idx);
END$$

DROP PROCEDURE IF EXISTS Usp_Web_Set_Coin_Use_password$$
CREATE PROCEDURE Usp_Web_Set_Coin_Use_password(IN p_u_idx INT, IN p_shop_idx INT, IN p_pwd VARCHAR(100), IN p_setCoin INT,
    OUT p_totalCoin INT, OUT p_shopName VARCHAR(100), OUT p_resultShopIdx INT, OUT p_result INT)
proc: BEGIN
    DECLARE v_pwd CHAR(64);
    SET p_totalCoin = (SELECT coin FROM userinfo WHERE u_idx = p_u_idx);
    SELECT shop_name, shop_idx, shop_pwd INTO p_shopName, p_resultShopIdx, v_pwd FROM shop WHERE shop_idx = p_shop_idx;
    IF p_totalCoin IS NULL THEN SET p_result = -60001; LEAVE proc; END IF;
    IF p_resultShopIdx IS NULL THEN SET p_result = -70001; LEAVE proc; END IF;
    IF p_setCoin IS NULL OR p_setCoin <= 0 THEN SET p_result = -70012; LEAVE proc; END IF;
    IF p_pwd IS NULL OR v_pwd <> SHA2(p_pwd, 256) THEN SET p_result = -70005; LEAVE proc; END IF;
    CALL usp_Coin_Use(p_u_idx, p_resultShopIdx, p_setCoin, p_totalCoin, p_result);
END$$

DROP PROCEDURE IF EXISTS Usp_Web_Set_Coin_Use_Beacon$$
CREATE PROCEDURE Usp_Web_Set_Coin_Use_Beacon(IN p_u_idx INT, IN p_beacon_uuid VARCHAR(50), IN p_beacon_major VARCHAR(10), IN p_beacon_minor VARCHAR(10),
    IN p_setCoin INT, OUT p_totalCoin INT, OUT p_shopName VARCHAR(100), OUT p_resultShopIdx INT, OUT p_result INT)
proc: BEGIN
    SET p_totalCoin = (SELECT coin FROM userinfo WHERE u_idx = p_u_idx);
    SELECT s.shop_name, s.shop_idx INTO p_shopName, p_resultShopIdx
    FROM beacon b JOIN shop s ON s.shop_idx = b.shop_idx
    WHERE b.beacon_uuid = p_beacon_uuid AND b.major = p_beacon_major AND b.minor = p_beacon_minor;
    IF p_totalCoin IS NULL THEN SET p_result = -60001; LEAVE proc; END IF;
    IF p_resultShopIdx IS NULL THEN SET p_result = -70001; LEAVE proc; END IF;
    IF p_setCoin IS NULL OR p_setCoin <= 0 THEN SET p_result = -70012; LEAVE proc; END IF;
    CALL usp_Coin_Use(p_u_idx, p_resultShopIdx, p_setCoin, p_totalCoin, p_result);
END$$

-- 거래 내역: min, 코인 (숨긴 행 제외, 최근 순)
DROP PROCEDURE IF EXISTS Usp_Web_Get_History_min_List$$
CREATE PROCEDURE Usp_Web_Get_History_min_List(IN p_u_idx INT, IN p_page INT, OUT p_totalpage INT)
BEGIN
    DECLARE v_offset INT DEFAULT (GREATEST(COALESCE(p_page, 1), 1) - 1) * 10;
    SET p_totalpage = (SELECT CEIL(COUNT(*) / 10) FROM history_min WHERE u_idx = p_u_idx AND del_yn = 'N');
    SELECT h.history_idx, h.shop_idx, COALESCE(s.shop_name, '') AS shop_name, h.`min`, h.kind, h.regdate
    FROM history_min h LEFT JOIN shop s ON s.shop_idx = h.shop_idx
    WHERE h.u_idx = p_u_idx AND h.del_yn = 'N'
    ORDER BY h.history_idx DESC
    LIMIT 10 OFFSET v_offset;
END$$

DROP PROCEDURE IF EXISTS Usp_Web_Get_History_Coin_List$$
CREATE PROCEDURE Usp_Web_Get_History_Coin_List(IN p_u_idx INT, IN p_page INT, OUT p_totalpage INT)
BEGIN
    DECLARE v_offset INT DEFAULT (GREATEST(COALESCE(p_page, 1), 1) - 1) * 10;
    SET p_totalpage = (SELECT CEIL(COUNT(*) / 10) FROM history_coin WHERE u_idx = p_u_idx AND del_yn = 'N');
    SELECT h.history_idx, h.shop_idx, COALESCE(s.shop_name, '') AS shop_name, h.coin, h.kind, h.ref_idx, h.regdate
    FROM history_coin h LEFT JOIN shop s ON s.shop_idx = h.shop_idx
    WHERE h.u_idx = p_u_idx AND h.del_yn = 'N'
    ORDER BY h.history_idx DESC
    LIMIT 10 OFFSET v_offset;
END$$

-- 내역 숨기기: p_history_idx 는 콤마로 구분한 번호 목록, 회원 자신의 행만 숨긴다
DROP PROCEDURE IF EXISTS Usp_Web_Set_History_Min_Delete$$
CREATE PROCEDURE Usp_Web_Set_History_Min_Delete(IN p_u_idx INT, IN p_history_idx VARCHAR(4000), OUT p_result INT)
proc: BEGIN
    DECLARE v_list VARCHAR(4000) DEFAULT REPLACE(COALESCE(p_history_idx, ''), ' ', '');
    IF v_list = '' THEN SET p_result = -70012; LEAVE proc; END IF;
    UPDATE history_min SET del_yn = 'Y' WHERE u_idx = p_u_idx AND FIND_IN_SET(history_idx, v_list) > 0;
    SET p_result = 1;
END$$

DROP PROCEDURE IF EXISTS Usp_Web_Set_History_Coin_Delete$$
CREATE PROCEDURE Usp_Web_Set_History_Coin_Delete(IN p_u_idx INT, IN p_history_idx VARCHAR(4000), OUT p_result INT)
proc: BEGIN
    DECLARE v_list VARCHAR(4000) DEFAULT REPLACE(COALESCE(p_history_idx, ''), ' ', '');
    IF v_list = '' THEN SET p_result = -70012; LEAVE proc; END IF;
    UPDATE history_coin SET del_yn = 'Y' WHERE u_idx = p_u_idx AND FIND_IN_SET(history_idx, v_list) > 0;
    SET p_result = 1;
END$$

DELIMITER ;
