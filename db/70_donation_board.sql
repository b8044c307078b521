-- 기부 (캠페인 리스트, 상세, 캠페인 기부 내역, 기부하기, 회원 기부 내역), 공지사항, FAQ
DELIMITER $$

-- 기부 캠페인 리스트 (최신순, 한 페이지 10건)
DROP PROCEDURE IF EXISTS Usp_Web_Get_Donation_list$$
CREATE PROCEDURE Usp_Web_Get_Donation_list(IN p_page INT, OUT p_totalpage INT)
BEGIN
    DECLARE v_offset INT;
    SET v_offset = (GREATEST(COALESCE(p_page, 1), 1) - 1) * 10;
    SET p_totalpage = (SELECT CEIL(COUNT(*) / 10) FROM donation);
    SELECT d_idx, d_title, d_org, d_image, goal_coin, total_coin,
           CAST(LEAST(FLOOR(total_coin * 100 / GREATEST(goal_coin, 1)), 100) AS SIGNED) AS percent,
           start_date, end_date
    FROM donation
    ORDER BY d_idx DESC
    LIMIT v_offset, 10;
END$$

-- 기부 캠페인 상세 (기부한 사람 수 포함). 없는 캠페인이면 빈 결과
DROP PROCEDURE IF EXISTS Usp_Web_Get_Donation_detail$$
CREATE PROCEDURE Usp_Web_Get_Donation_detail(IN p_d_idx INT)
BEGIN
    SELECT d.d_idx, d.d_title, d.d_org, d.d_contents, d.d_image, d.goal_coin, d.total_coin,
           CAST(LEAST(FLOOR(d.total_coin * 100 / GREATEST(d.goal_coin, 1)), 100) AS SIGNED) AS percent,
           (SELECT COUNT(DISTINCT h.u_idx) FROM donation_history h WHERE h.d_idx = d.d_idx) AS donor_count,
           d.start_date, d.end_date, d.regdate
    FROM donation d
    WHERE d.d_idx = p_d_idx;
END$$

-- 한 캠페인에 들어온 기부 (최신순, 한 페이지 10건)
DROP PROCEDURE IF EXISTS Usp_Web_Get_Donation_History$$
CREATE PROCEDURE Usp_Web_Get_Donation_History(IN p_d_idx INT, IN p_page INT, OUT p_totalpage INT)
BEGIN
    DECLARE v_offset INT;
    SET v_offset = (GREATEST(COALESCE(p_page, 1), 1) - 1) * 10;
    SET p_totalpage = (SELECT CEIL(COUNT(*) / 10) FROM donation_history WHERE d_idx = p_d_idx);
    SELECT dh_idx, d_idx, u_idx, coin, regdate
    FROM donation_history
    WHERE d_idx = p_d_idx
    ORDER BY dh_idx DESC
    LIMIT v_offset, 10;
END$$

-- 기부하기: 회원 코인에서 빼고 캠페인 누적 코인에 더한다. 기부 내역과 코인 내역(kind donation, ref_idx = d_idx)을 남긴다.
-- -60001 회원 없음, -70012 0 이하 코인, -70011 없는 캠페인, -70004 코인 부족
DROP PROCEDURE IF EXISTS Usp_Web_Set_Donation_Use$$
CREATE PROCEDURE Usp_Web_Set_Donation_Use(IN p_u_idx INT, IN p_d_idx INT, IN p_coin INT, OUT p_result INT)
proc: BEGIN
    DECLARE EXIT HANDLER FOR SQLEXCEPTION
    BEGIN
        ROLLBACK;
        RESIGNAL;
    END;
    IF NOT EXISTS (SELECT 1 FROM userinfo WHERE u_idx = p_u_idx) THEN SET p_result = -60001; LEAVE proc; END IF;
    IF p_coin IS NULL OR p_coin <= 0 THEN SET p_result = -70012; LEAVE proc; END IF;
    IF NOT EXISTS (SELECT 1 FROM donation WHERE d_idx = p_d_idx) THEN SET p_result = -70011; LEAVE proc; END IF;

    START TRANSACTION;
    UPDATE userinfo SET coin = coin - p_coin WHERE u_idx = p_u_idx AND coin >= p_coin;
    IF ROW_COUNT() = 0 THEN
        ROLLBACK;
        SET p_result = -70004;
        LEAVE proc;
    END IF;
    UPDATE donation SET total_coin = total_coin + p_coin WHERE d_idx = p_d_idx;
    INSERT INTO donation_history (d_idx, u_idx, coin) VALUES (p_d_idx, p_u_idx, p_coin);
    INSERT INTO history_coin (u_idx, shop_idx, coin, kind, ref_idx) VALUES (p_u_idx, 0, -p_coin, 'donation', p_d_idx);
    COMMIT;
    SET p_result = 1;
END$$

-- 회원의 기부 내역 (최신순, 한 페이지 10건)과 기부한 코인 합계
DROP PROCEDURE IF EXISTS Usp_Web_Get_History_Donation_List$$
CREATE PROCEDURE Usp_Web_Get_History_Donation_List(IN p_u_idx INT, IN p_page INT, OUT p_totalpage INT, OUT p_SumCoin INT)
BEGIN
    DECLARE v_offset INT;
    SET v_offset = (GREATEST(COALESCE(p_page, 1), 1) - 1) * 10;
    SELECT CEIL(COUNT(*) / 10), COALESCE(SUM(coin), 0) INTO p_totalpage, p_SumCoin
    FROM donation_history WHERE u_idx = p_u_idx;
    SELECT h.dh_idx, h.d_idx, d.d_title, d.d_org, h.coin, h.regdate
    FROM donation_history h
    JOIN donation d ON d.d_idx = h.d_idx
    WHERE h.u_idx = p_u_idx
    ORDER BY h.dh_idx DESC
    LIMIT v_offset, 10;
END$$

-- 게시판 리스트 (board_type 2: 공지사항). 검색어가 있으면 제목이나 내용에 든 글만, 최신순 10건
DROP PROCEDURE IF EXISTS usp_Web_Get_Board_List$$
CREATE PROCEDURE usp_Web_Get_Board_List(IN p_board_type INT, IN p_searchText VARCHAR(200), IN p_page INT, OUT p_totalpage INT)
BEGIN
    DECLARE v_offset INT;
    DECLARE v_text VARCHAR(200);
    SET v_offset = (GREATEST(COALESCE(p_page, 1), 1) - 1) * 10;
    SET v_text = COALESCE(p_searchText, '');
    SET p_totalpage = (SELECT CEIL(COUNT(*) / 10) FROM board
                       WHERE board_type = p_board_type AND (v_text = '' OR LOCATE(v_text, title) > 0 OR LOCATE(v_text, contents) > 0));
    SELECT board_idx, board_type, title, contents, regdate
    FROM board
    WHERE board_type = p_board_type AND (v_text = '' OR LOCATE(v_text, title) > 0 OR LOCATE(v_text, contents) > 0)
    ORDER BY regdate DESC, board_idx DESC
    LIMIT v_offset, 10;
END$$

-- FAQ 리스트. 빈 분류는 전체, 검색어가 있으면 질문이나 답에 든 것만, sort 순 10건
DROP PROCEDURE IF EXISTS usp_Web_Get_FAQ_List$$
CREATE PROCEDURE usp_Web_Get_FAQ_List(IN p_faq_category VARCHAR(20), IN p_searchText VARCHAR(200), IN p_page INT, OUT p_totalpage INT)
BEGIN
    DECLARE v_offset INT;
    DECLARE v_category VARCHAR(20);
    DECLARE v_text VARCHAR(200);
    SET v_offset = (GREATEST(COALESCE(p_page, 1), 1) - 1) * 10;
    SET v_category = COALESCE(p_faq_category, '');
    SET v_text = COALESCE(p_searchText, '');
    SET p_totalpage = (SELECT CEIL(COUNT(*) / 10) FROM faq
                       WHERE (v_category = '' OR faq_category = v_category)
                         AND (v_text = '' OR LOCATE(v_text, question) > 0 OR LOCATE(v_text, answer) > 0));
    SELECT faq_idx, faq_category, question, answer
    FROM faq
    WHERE (v_category = '' OR faq_category = v_category)
      AND (v_text = '' OR LOCATE(v_text, question) > 0 OR LOCATE(v_text, answer) > 0)
    ORDER BY sort, faq_idx
    LIMIT v_offset, 10;
END$$

DELIMITER ;
