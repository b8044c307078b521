-- 체류: 비콘 체크인, 체류 업데이트, 체크아웃
DELIMITER $$

-- 회원의 열린 체류(인증키)에 마지막 업데이트 이후의 min 을 더한다 (가맹점 min, 회원 min, min 내역).
-- 그 가맹점의 첫 체류가 웰컴 min 에 이르면 웰컴 코인을 한 번 준다 (p_welcome = 'Y').
-- 열린 체류가 아니면 p_check_idx 는 NULL.
DROP PROCEDURE IF EXISTS sp_Check_AddMinute$$
CREATE PROCEDURE sp_Check_AddMinute(IN p_u_idx INT, IN p_check_certkey VARCHAR(64), OUT p_check_idx INT, OUT p_shop_idx INT, OUT p_welcome CHAR(1))
proc: BEGIN
    DECLARE v_minute INT;
    DECLARE v_use_minute INT;
    DECLARE v_welcome_minute INT;
    DECLARE v_welcome_coin INT;

    SET p_check_idx = NULL, p_welcome = 'N';
    SELECT check_idx, shop_idx, TIMESTAMPDIFF(MINUTE, last_update_date, NOW())
    INTO p_check_idx, p_shop_idx, v_minute
    FROM shop_check WHERE check_certkey = p_check_certkey AND u_idx = p_u_idx AND check_out_date IS NULL;
    IF p_check_idx IS NULL THEN LEAVE proc; END IF;

    INSERT IGNORE INTO user_min (u_idx, shop_idx) VALUES (p_u_idx, p_shop_idx);
    IF v_minute > 0 THEN
        UPDATE shop_check SET use_minute = use_minute + v_minute, last_update_date = last_update_date + INTERVAL v_minute MINUTE WHERE check_idx = p_check_idx;
        UPDATE user_min SET `min` = `min` + v_minute WHERE u_idx = p_u_idx AND shop_idx = p_shop_idx;
        UPDATE userinfo SET `min` = `min` + v_minute WHERE u_idx = p_u_idx;
        INSERT INTO history_min (u_idx, shop_idx, `min`, kind) VALUES (p_u_idx, p_shop_idx, v_minute, 'stay');
    END IF;

    SELECT welcome_minute, welcome_coin INTO v_welcome_minute, v_welcome_coin FROM shop WHERE shop_idx = p_shop_idx;
    SET v_use_minute = (SELECT use_minute FROM shop_check WHERE check_idx = p_check_idx);
    IF v_welcome_coin > 0 AND v_use_minute >= v_welcome_minute
        AND NOT EXISTS (SELECT 1 FROM shop_check WHERE u_idx = p_u_idx AND shop_idx = p_shop_idx AND check_idx < p_check_idx)
        AND EXISTS (SELECT 1 FROM user_min WHERE u_idx = p_u_idx AND shop_idx = p_shop_idx AND welcome_yn = 'N') THEN
        UPDATE user_min SET welcome_yn = 'Y', acc_coin = acc_coin + v_welcome_coin WHERE u_idx = p_u_idx AND shop_idx = p_shop_idx;
        UPDATE userinfo SET coin = coin + v_welcome_coin WHERE u_idx = p_u_idx;
        UPDATE shop_check SET add_coin = add_coin + v_welcome_coin WHERE check_idx = p_check_idx;
        INSERT INTO history_coin (u_idx, shop_idx, coin, kind) VALUES (p_u_idx, p_shop_idx, v_welcome_coin, 'welcome');
        SET p_welcome = 'Y';
    END IF;
END$$

-- 체크인. Otype 1: 새 체류, 2: 이미 열린 체류
DROP PROCEDURE IF EXISTS Usp_Web_Set_Check_Insert$$
CREATE PROCEDURE Usp_Web_Set_Check_Insert(IN p_u_idx INT, IN p_beacon_uuid VARCHAR(50), IN p_major VARCHAR(10), IN p_minor VARCHAR(10),
    IN p_check_ip VARCHAR(50), IN p_la VARCHAR(20), IN p_lo VARCHAR(20), IN p_gps_enable VARCHAR(1),
    OUT p_Otype INT, OUT p_message VARCHAR(100), OUT p_cardKey VARCHAR(64), OUT p_cafeName VARCHAR(100), OUT p_result INT)
proc: BEGIN
    DECLARE v_beacon_idx INT;
    DECLARE v_shop_idx INT;
    DECLARE v_check_idx INT;

    IF NOT EXISTS (SELECT 1 FROM userinfo WHERE u_idx = p_u_idx) THEN
        SET p_result = -60001, p_message = '회원 없음'; LEAVE proc;
    END IF;
    SELECT beacon_idx, shop_idx INTO v_beacon_idx, v_shop_idx FROM beacon
    WHERE beacon_uuid = p_beacon_uuid AND major = p_major AND minor = p_minor;
    IF v_beacon_idx IS NULL THEN
        SET p_result = -70001, p_message = '등록되지 않은 비콘'; LEAVE proc;
    END IF;

    SET v_check_idx = (SELECT MAX(check_idx) FROM shop_check WHERE u_idx = p_u_idx AND check_out_date IS NULL);
    IF v_check_idx IS NULL THEN
        INSERT INTO shop_check (u_idx, shop_idx, beacon_idx, check_certkey, check_in_date, last_update_date, check_ip, la, lo, gps_enable)
        VALUES (p_u_idx, v_shop_idx, v_beacon_idx, REPLACE(UUID(), '-', ''), NOW(), NOW(),
                COALESCE(p_check_ip, ''), COALESCE(p_la, ''), COALESCE(p_lo, ''), COALESCE(p_gps_enable, ''));
        SET v_check_idx = LAST_INSERT_ID(), p_Otype = 1, p_message = '체크인';
    ELSE
        SET p_Otype = 2, p_message = '체크인 중';
    END IF;

    SELECT c.check_certkey, s.shop_name INTO p_cardKey, p_cafeName
    FROM shop_check c JOIN shop s ON s.shop_idx = c.shop_idx WHERE c.check_idx = v_check_idx;
    SET p_result = 1;
END$$

-- 체류 업데이트: 마지막 업데이트 이후의 min 적립
DROP PROCEDURE IF EXISTS Usp_Web_Set_Check_Update$$
CREATE PROCEDURE Usp_Web_Set_Check_Update(IN p_u_idx INT, IN p_beacon_uuid VARCHAR(50), IN p_major VARCHAR(10), IN p_minor VARCHAR(10),
    IN p_check_ip VARCHAR(50), IN p_check_certkey VARCHAR(64), IN p_la VARCHAR(20), IN p_lo VARCHAR(20), IN p_gps_enable VARCHAR(1),
    OUT p_email VARCHAR(100), OUT p_Otype INT, OUT p_cafeName VARCHAR(100), OUT p_coin INT, OUT p_todayCoin INT, OUT p_accCoin INT,
    OUT p_welcomeMsgYn CHAR(1), OUT p_welcomeMinute INT, OUT p_welcomeAddCoin INT, OUT p_cardKey VARCHAR(64), OUT p_message VARCHAR(100), OUT p_result INT)
proc: BEGIN
    DECLARE v_check_idx INT;
    DECLARE v_shop_idx INT;

    CALL sp_Check_AddMinute(p_u_idx, p_check_certkey, v_check_idx, v_shop_idx, p_welcomeMsgYn);
    IF v_check_idx IS NULL THEN
        SET p_result = -70002, p_message = '열린 체크인이 아님'; LEAVE proc;
    END IF;

    SELECT shop_name, welcome_minute, welcome_coin INTO p_cafeName, p_welcomeMinute, p_welcomeAddCoin FROM shop WHERE shop_idx = v_shop_idx;
    SELECT email, coin INTO p_email, p_coin FROM userinfo WHERE u_idx = p_u_idx;
    SET p_accCoin = (SELECT acc_coin FROM user_min WHERE u_idx = p_u_idx AND shop_idx = v_shop_idx);
    SET p_todayCoin = (SELECT COALESCE(SUM(coin), 0) FROM history_coin WHERE u_idx = p_u_idx AND coin > 0 AND regdate >= CURDATE());
    SET p_Otype = 1, p_cardKey = p_check_certkey, p_message = '체류 중', p_result = 1;
END$$

-- 체크아웃: 남은 min 적립, 체류 종료, 자동 코인 전환 회원은 이 체류의 min 을 코인으로 교환
DROP PROCEDURE IF EXISTS Usp_Web_Set_Check_Out$$
CREATE PROCEDURE Usp_Web_Set_Check_Out(IN p_u_idx INT, IN p_beacon_uuid VARCHAR(50), IN p_major VARCHAR(10), IN p_minor VARCHAR(10),
    IN p_check_ip VARCHAR(50), IN p_check_certkey VARCHAR(64), IN p_la VARCHAR(20), IN p_lo VARCHAR(20), IN p_gps_enable VARCHAR(1),
    OUT p_message VARCHAR(100), OUT p_coin INT, OUT p_Otype VARCHAR(10), OUT p_todayCoin INT, OUT p_accCoin INT, OUT p_useMinute INT,
    OUT p_cafeName VARCHAR(100), OUT p_addCoin INT, OUT p_cardKey VARCHAR(64), OUT p_result INT)
proc: BEGIN
    DECLARE v_check_idx INT;
    DECLARE v_shop_idx INT;
    DECLARE v_welcome CHAR(1);
    DECLARE v_exchange_coin INT;
    DECLARE v_total_coin INT;
    DECLARE v_exchange_result INT;

    CALL sp_Check_AddMinute(p_u_idx, p_check_certkey, v_check_idx, v_shop_idx, v_welcome);
    IF v_check_idx IS NULL THEN
        SET p_result = -70002, p_message = '열린 체크인이 아님'; LEAVE proc;
    END IF;
    UPDATE shop_check SET check_out_date = NOW() WHERE check_idx = v_check_idx;
    SET p_useMinute = (SELECT use_minute FROM shop_check WHERE check_idx = v_check_idx);

    IF (SELECT isAutoExchangeCoin FROM userinfo WHERE u_idx = p_u_idx) = 'Y' THEN
        CALL Usp_Web_Set_Coin_Exchange(p_u_idx, v_shop_idx, p_useMinute, v_exchange_coin, v_total_coin, v_exchange_result);
        IF v_exchange_result = 1 THEN
            UPDATE shop_check SET add_coin = add_coin + v_exchange_coin WHERE check_idx = v_check_idx;
        END IF;
    END IF;

    SELECT add_coin INTO p_addCoin FROM shop_check WHERE check_idx = v_check_idx;
    SET p_cafeName = (SELECT shop_name FROM shop WHERE shop_idx = v_shop_idx);
    SET p_coin = (SELECT coin FROM userinfo WHERE u_idx = p_u_idx);
    SET p_accCoin = (SELECT acc_coin FROM user_min WHERE u_idx = p_u_idx AND shop_idx = v_shop_idx);
    SET p_todayCoin = (SELECT COALESCE(SUM(coin), 0) FROM history_coin WHERE u_idx = p_u_idx AND coin > 0 AND regdate >= CURDATE());
    SET p_Otype = 'OUT', p_cardKey = p_check_certkey, p_message = '체크아웃', p_result = 1;
END$$

DELIMITER ;
