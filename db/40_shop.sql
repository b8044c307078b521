-- 가맹점: 리스트, 상세, 조회, 북마크, 리뷰 (작성 가능 여부, 등록, 신고, 삭제)
--   위치 (latitude, longitude): '' / '0' / NULL 이면 위치 없음 -> distance 0
--   distance: 호출한 위치에서 가맹점까지 km (소수 셋째 자리)
--   sort: '' / distance 가까운 순 (search 중심이 있으면 그 중심에서 가까운 순), name 이름 순, new 최근 등록 순
--   리뷰: 가맹점 체류 (shop_check) 한 번에 리뷰 한 개. 삭제한 리뷰는 세지 않는다.
DELIMITER $$

-- 가맹점 리스트 (bookmark_yn: 회원의 북마크 여부)
DROP PROCEDURE IF EXISTS Usp_Web_Get_Shopinfo_list$$
CREATE PROCEDURE Usp_Web_Get_Shopinfo_list(IN p_latitude VARCHAR(30), IN p_longitude VARCHAR(30),
    IN p_search_latitude VARCHAR(30), IN p_search_longitude VARCHAR(30), IN p_u_idx INT,
    IN p_shop_category VARCHAR(20), IN p_searchText VARCHAR(100), IN p_sort VARCHAR(20), IN p_shop_type VARCHAR(20),
    IN p_page INT, OUT p_totalpage INT)
BEGIN
    DECLARE v_lat DOUBLE DEFAULT fn_position(p_latitude);
    DECLARE v_lon DOUBLE DEFAULT fn_position(p_longitude);
    DECLARE v_olat DOUBLE DEFAULT fn_position(p_search_latitude);
    DECLARE v_olon DOUBLE DEFAULT fn_position(p_search_longitude);
    DECLARE v_offset INT DEFAULT (GREATEST(COALESCE(p_page, 1), 1) - 1) * 10;
    IF v_olat IS NULL OR v_olon IS NULL THEN
        SET v_olat = v_lat, v_olon = v_lon;
    END IF;

    DROP TEMPORARY TABLE IF EXISTS tmp_shop_list;
    CREATE TEMPORARY TABLE tmp_shop_list AS
    SELECT s.shop_idx, s.shop_name, s.category_idx, c.category_name, s.shop_type, s.shop_addr, s.shop_tel, s.shop_intro,
           s.latitude, s.longitude, s.shop_logo, s.min_per_coin, s.welcome_minute, s.welcome_coin, s.regdate,
           COALESCE(ROUND(fn_distance(v_lat, v_lon, s.latitude, s.longitude), 3), 0) AS distance,
           CASE WHEN b.shop_idx IS NULL THEN 'N' ELSE 'Y' END AS bookmark_yn,
           fn_distance(v_olat, v_olon, s.latitude, s.longitude) AS order_distance
    FROM shop s
    LEFT JOIN shop_category c ON c.category_idx = s.category_idx
    LEFT JOIN shop_bookmark b ON b.u_idx = p_u_idx AND b.shop_idx = s.shop_idx
    WHERE (COALESCE(p_shop_category, '') IN ('', '0') OR s.category_idx = p_shop_category)
      AND (COALESCE(p_shop_type, '') = '' OR s.shop_type = p_shop_type)
      AND (COALESCE(p_searchText, '') = '' OR s.shop_name LIKE CONCAT('%', p_searchText, '%')
           OR s.shop_addr LIKE CONCAT('%', p_searchText, '%'));

    SET p_totalpage = (SELECT CEIL(COUNT(*) / 10) FROM tmp_shop_list);

    SELECT shop_idx, shop_name, category_idx, category_name, shop_type, shop_addr, shop_tel, shop_intro,
           latitude, longitude, shop_logo, min_per_coin, welcome_minute, welcome_coin, distance, bookmark_yn
    FROM tmp_shop_list
    ORDER BY CASE WHEN p_sort = 'name' THEN shop_name END,
             CASE WHEN p_sort = 'new' THEN regdate END DESC,
             order_distance, shop_idx
    LIMIT 10 OFFSET v_offset;

    DROP TEMPORARY TABLE tmp_shop_list;
END$$

-- 가맹점 상세: shop_info, Shop_Image, shop_category, shop_coupon (지금 받을 수 있는 기간의 쿠폰), user_min (없으면 0)
DROP PROCEDURE IF EXISTS Usp_Web_Get_Shopinfo_Detail$$
CREATE PROCEDURE Usp_Web_Get_Shopinfo_Detail(IN p_u_idx INT, IN p_latitude VARCHAR(30), IN p_longitude VARCHAR(30), IN p_shop_idx INT)
BEGIN
    CALL Usp_Web_Get_Shopinfo_View(p_u_idx, p_latitude, p_longitude, p_shop_idx);

    SELECT image_idx, shop_idx, image_url, sort FROM shop_image WHERE shop_idx = p_shop_idx ORDER BY sort, image_idx;

    SELECT c.category_idx, c.category_name FROM shop s JOIN shop_category c ON c.category_idx = s.category_idx
    WHERE s.shop_idx = p_shop_idx;

    SELECT coupon_master_idx, shop_idx, coupon_title, coupon_category, coupon_contents, coupon_image, coupon_coin,
           start_date, end_date, valid_days, total_count, CAST(total_count - issued_count AS SIGNED) AS remain_count
    FROM coupon_master
    WHERE shop_idx = p_shop_idx AND NOW() BETWEEN start_date AND end_date
    ORDER BY coupon_coin, coupon_master_idx;

    SELECT s.shop_idx, CAST(COALESCE(m.u_idx, p_u_idx) AS SIGNED) AS u_idx, CAST(COALESCE(m.`min`, 0) AS SIGNED) AS `min`,
           CAST(COALESCE(m.acc_coin, 0) AS SIGNED) AS acc_coin, COALESCE(m.welcome_yn, 'N') AS welcome_yn, s.min_per_coin
    FROM shop s
    LEFT JOIN user_min m ON m.u_idx = p_u_idx AND m.shop_idx = s.shop_idx
    WHERE s.shop_idx = p_shop_idx;
END$$

-- 가맹점 한 곳 (거리, 북마크 여부, 리뷰 평균과 수)
DROP PROCEDURE IF EXISTS Usp_Web_Get_Shopinfo_View$$
CREATE PROCEDURE Usp_Web_Get_Shopinfo_View(IN p_u_idx INT, IN p_latitude VARCHAR(30), IN p_longitude VARCHAR(30), IN p_shop_idx INT)
BEGIN
    SELECT s.shop_idx, s.shop_name, s.category_idx, c.category_name, s.shop_type, s.shop_addr, s.shop_tel, s.shop_intro,
           s.latitude, s.longitude, s.shop_logo, s.min_per_coin, s.welcome_minute, s.welcome_coin,
           COALESCE(ROUND(fn_distance(fn_position(p_latitude), fn_position(p_longitude), s.latitude, s.longitude), 3), 0) AS distance,
           CASE WHEN EXISTS (SELECT 1 FROM shop_bookmark b WHERE b.u_idx = p_u_idx AND b.shop_idx = s.shop_idx) THEN 'Y' ELSE 'N' END AS bookmark_yn,
           (SELECT CAST(COALESCE(ROUND(AVG(r.grade)), 0) AS SIGNED) FROM shop_review r WHERE r.shop_idx = s.shop_idx AND r.del_yn = 'N') AS review_avg,
           (SELECT COUNT(*) FROM shop_review r WHERE r.shop_idx = s.shop_idx AND r.del_yn = 'N') AS review_cnt
    FROM shop s
    LEFT JOIN shop_category c ON c.category_idx = s.category_idx
    WHERE s.shop_idx = p_shop_idx;
END$$

-- 북마크한 가맹점 리스트
DROP PROCEDURE IF EXISTS Usp_Web_Get_ShopBookmark_List$$
CREATE PROCEDURE Usp_Web_Get_ShopBookmark_List(IN p_latitude VARCHAR(30), IN p_longitude VARCHAR(30), IN p_u_idx INT,
    IN p_searchText VARCHAR(100), IN p_sort VARCHAR(20), IN p_page INT, OUT p_totalpage INT)
BEGIN
    DECLARE v_lat DOUBLE DEFAULT fn_position(p_latitude);
    DECLARE v_lon DOUBLE DEFAULT fn_position(p_longitude);
    DECLARE v_offset INT DEFAULT (GREATEST(COALESCE(p_page, 1), 1) - 1) * 10;

    SET p_totalpage = (SELECT CEIL(COUNT(*) / 10) FROM shop_bookmark b JOIN shop s ON s.shop_idx = b.shop_idx
        WHERE b.u_idx = p_u_idx AND (COALESCE(p_searchText, '') = '' OR s.shop_name LIKE CONCAT('%', p_searchText, '%')
              OR s.shop_addr LIKE CONCAT('%', p_searchText, '%')));

    SELECT s.shop_idx, s.shop_name, s.category_idx, c.category_name, s.shop_type, s.shop_addr, s.shop_tel, s.shop_intro,
           s.latitude, s.longitude, s.shop_logo, s.min_per_coin, s.welcome_minute, s.welcome_coin,
           COALESCE(ROUND(fn_distance(v_lat, v_lon, s.latitude, s.longitude), 3), 0) AS distance,
           'Y' AS bookmark_yn, b.regdate AS bookmark_date
    FROM shop_bookmark b
    JOIN shop s ON s.shop_idx = b.shop_idx
    LEFT JOIN shop_category c ON c.category_idx = s.category_idx
    WHERE b.u_idx = p_u_idx
      AND (COALESCE(p_searchText, '') = '' OR s.shop_name LIKE CONCAT('%', p_searchText, '%')
           OR s.shop_addr LIKE CONCAT('%', p_searchText, '%'))
    ORDER BY CASE WHEN p_sort = 'name' THEN s.shop_name END,
             CASE WHEN p_sort = 'new' THEN b.regdate END DESC,
             fn_distance(v_lat, v_lon, s.latitude, s.longitude), s.shop_idx
    LIMIT 10 OFFSET v_offset;
END$$

-- 북마크 등록 (이미 있으면 그대로 1). -70001 없는 가맹점
DROP PROCEDURE IF EXISTS Usp_Web_Set_ShopBookmark_Insert$$
CREATE PROCEDURE Usp_Web_Set_ShopBookmark_Insert(IN p_u_idx INT, IN p_shop_idx INT, OUT p_result INT)
proc: BEGIN
    IF NOT EXISTS (SELECT 1 FROM shop WHERE shop_idx = p_shop_idx) THEN SET p_result = -70001; LEAVE proc; END IF;
    INSERT IGNORE INTO shop_bookmark (u_idx, shop_idx) VALUES (p_u_idx, p_shop_idx);
    SET p_result = 1;
END$$

-- 북마크 삭제 (p_shop_idx: 콤마 구분 목록). -70012 빈 목록
DROP PROCEDURE IF EXISTS Usp_Web_Set_ShopBookmark_Delete$$
CREATE PROCEDURE Usp_Web_Set_ShopBookmark_Delete(IN p_u_idx INT, IN p_shop_idx VARCHAR(1000), OUT p_result INT)
proc: BEGIN
    DECLARE v_list VARCHAR(1000) DEFAULT REPLACE(COALESCE(p_shop_idx, ''), ' ', '');
    IF v_list = '' THEN SET p_result = -70012; LEAVE proc; END IF;
    DELETE FROM shop_bookmark WHERE u_idx = p_u_idx AND FIND_IN_SET(shop_idx, v_list) > 0;
    SET p_result = 1;
END$$

-- 리뷰 리스트 (최근 순). p_Avg: 평점 평균 (반올림), p_tcnt: 리뷰 수
DROP PROCEDURE IF EXISTS Usp_Web_Get_ShopReview_List$$
CREATE PROCEDURE Usp_Web_Get_ShopReview_List(IN p_shop_idx INT, IN p_page INT, OUT p_totalpage INT, OUT p_Avg INT, OUT p_tcnt INT)
BEGIN
    DECLARE v_offset INT DEFAULT (GREATEST(COALESCE(p_page, 1), 1) - 1) * 10;
    SELECT COUNT(*), COALESCE(ROUND(AVG(grade)), 0) INTO p_tcnt, p_Avg FROM shop_review WHERE shop_idx = p_shop_idx AND del_yn = 'N';
    SET p_totalpage = CEIL(p_tcnt / 10);

    SELECT r.review_idx, r.shop_idx, r.u_idx, r.grade, r.review_contents, r.review_image, r.regdate,
           (SELECT COUNT(*) FROM shop_review_report p WHERE p.review_idx = r.review_idx) AS ReportCnt
    FROM shop_review r
    WHERE r.shop_idx = p_shop_idx AND r.del_yn = 'N'
    ORDER BY r.review_idx DESC
    LIMIT 10 OFFSET v_offset;
END$$

-- 리뷰 작성 가능 여부: 체류 한 번에 리뷰 한 개. -70008 체류 이력 없음, -70009 체류마다 이미 리뷰를 썼음
DROP PROCEDURE IF EXISTS Usp_Web_Get_ShopReview_Check$$
CREATE PROCEDURE Usp_Web_Get_ShopReview_Check(IN p_u_idx INT, IN p_shop_idx INT, OUT p_result INT)
BEGIN
    DECLARE v_stays INT DEFAULT (SELECT COUNT(*) FROM shop_check WHERE u_idx = p_u_idx AND shop_idx = p_shop_idx);
    DECLARE v_reviews INT DEFAULT (SELECT COUNT(*) FROM shop_review WHERE u_idx = p_u_idx AND shop_idx = p_shop_idx AND del_yn = 'N');
    SET p_result = CASE WHEN v_stays = 0 THEN -70008 WHEN v_reviews >= v_stays THEN -70009 ELSE 1 END;
END$$

-- 리뷰 등록 (p_review_image: 사진 주소, 없으면 ''). 작성 가능 여부를 다시 본다.
DROP PROCEDURE IF EXISTS Usp_Web_Set_ShopReview_Insert$$
CREATE PROCEDURE Usp_Web_Set_ShopReview_Insert(IN p_shop_idx INT, IN p_u_idx INT, IN p_review_contents VARCHAR(1000), IN p_grade INT,
    IN p_review_image VARCHAR(500), OUT p_result INT)
proc: BEGIN
    CALL Usp_Web_Get_ShopReview_Check(p_u_idx, p_shop_idx, p_result);
    IF p_result <> 1 THEN LEAVE proc; END IF;
    INSERT INTO shop_review (shop_idx, u_idx, grade, review_contents, review_image)
    VALUES (p_shop_idx, p_u_idx, COALESCE(p_grade, 0), COALESCE(p_review_contents, ''), COALESCE(p_review_image, ''));
    SET p_result = 1;
END$$

-- 리뷰 신고. p_ReportCnt: 그 리뷰의 신고 수. -70010 없는 리뷰
DROP PROCEDURE IF EXISTS Usp_Web_Set_ShopReviewReport_Insert$$
CREATE PROCEDURE Usp_Web_Set_ShopReviewReport_Insert(IN p_review_idx INT, IN p_u_idx INT, IN p_reason_category VARCHAR(20),
    IN p_reason_contents VARCHAR(1000), OUT p_ReportCnt INT, OUT p_result INT)
proc: BEGIN
    SET p_ReportCnt = 0;
    IF NOT EXISTS (SELECT 1 FROM shop_review WHERE review_idx = p_review_idx AND del_yn = 'N') THEN SET p_result = -70010; LEAVE proc; END IF;
    INSERT INTO shop_review_report (review_idx, u_idx, reason_category, reason_contents)
    VALUES (p_review_idx, p_u_idx, COALESCE(p_reason_category, ''), COALESCE(p_reason_contents, ''));
    SET p_ReportCnt = (SELECT COUNT(*) FROM shop_review_report WHERE review_idx = p_review_idx);
    SET p_result = 1;
END$$

-- 리뷰 삭제 (작성자만, del_yn = 'Y'). -70010 작성자 아님, 없는 리뷰
DROP PROCEDURE IF EXISTS Usp_Web_Set_ShopReview_Delete$$
CREATE PROCEDURE Usp_Web_Set_ShopReview_Delete(IN p_shop_idx INT, IN p_u_idx INT, IN p_review_idx INT, OUT p_result INT)
BEGIN
    UPDATE shop_review SET del_yn = 'Y'
    WHERE review_idx = p_review_idx AND shop_idx = p_shop_idx AND u_idx = p_u_idx AND del_yn = 'N';
    SET p_result = IF(ROW_COUNT() = 1, 1, -70010);
END$$

DELIMITER ;
