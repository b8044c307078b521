-- 회원, SMS 인증, 우편번호
DELIMITER $$

DROP PROCEDURE IF EXISTS Usp_Web_Get_Userinfo_By_idx$$
CREATE PROCEDURE Usp_Web_Get_Userinfo_By_idx(IN p_u_idx INT)
BEGIN
    SELECT * FROM v_userinfo WHERE u_idx = p_u_idx;
END$$

DROP PROCEDURE IF EXISTS Usp_Web_Get_Userinfo_By_phone$$
CREATE PROCEDURE Usp_Web_Get_Userinfo_By_phone(IN p_phone VARCHAR(20))
BEGIN
    SELECT * FROM v_userinfo WHERE phone = p_phone AND u_status <> 0 ORDER BY u_idx DESC LIMIT 1;
END$$

-- 기기의 임시회원 (없으면 새로 만든다). Otype 1: 새 임시회원, 2: 기존 임시회원
DROP PROCEDURE IF EXISTS Usp_Web_Set_Userinfo_Tempuser_Insert$$
CREATE PROCEDURE Usp_Web_Set_Userinfo_Tempuser_Insert(IN p_device_id VARCHAR(200), IN p_app_id VARCHAR(500), IN p_os_type VARCHAR(10),
    OUT p_u_idx_out INT, OUT p_Otype INT)
BEGIN
    SET p_u_idx_out = (SELECT MAX(u_idx) FROM userinfo WHERE device_id = p_device_id AND u_status = 0);
    IF p_u_idx_out IS NULL THEN
        INSERT INTO userinfo (device_id, app_id, os_type, u_status) VALUES (p_device_id, COALESCE(p_app_id, ''), COALESCE(p_os_type, ''), 0);
        SET p_u_idx_out = LAST_INSERT_ID(), p_Otype = 1;
    ELSE
        UPDATE userinfo SET app_id = COALESCE(p_app_id, ''), os_type = COALESCE(p_os_type, '') WHERE u_idx = p_u_idx_out;
        SET p_Otype = 2;
    END IF;
    SELECT * FROM v_userinfo WHERE u_idx = p_u_idx_out;
END$$

-- 전화번호를 지금부터 1시간 차단하고 그 끝 시각을 돌려준다
DROP PROCEDURE IF EXISTS sp_Auth_Block$$
CREATE PROCEDURE sp_Auth_Block(IN p_auth_phone VARCHAR(20), OUT p_block_endDate VARCHAR(20))
BEGIN
    DECLARE v_block DATETIME DEFAULT NOW() + INTERVAL 1 HOUR;
    INSERT INTO auth_block (auth_phone, block_endDate) VALUES (p_auth_phone, v_block)
        ON DUPLICATE KEY UPDATE block_endDate = v_block;
    SET p_block_endDate = DATE_FORMAT(v_block, '%Y-%m-%d %H:%i:%s');
END$$

-- SMS 인증번호 등록. 하루 5번까지 (차단이 끝난 뒤부터 다시 센다), 6번째 요청은 전화번호를 1시간 차단하고 -50001
DROP PROCEDURE IF EXISTS Usp_Web_Set_Auth_Insert$$
CREATE PROCEDURE Usp_Web_Set_Auth_Insert(IN p_auth_type INT, IN p_auth_phone VARCHAR(20), IN p_auth_num VARCHAR(10),
    INOUT p_auth_idx INT, INOUT p_auth_count INT, INOUT p_block_endDate VARCHAR(20), OUT p_result INT)
proc: BEGIN
    DECLARE v_block DATETIME;
    SET v_block = (SELECT block_endDate FROM auth_block WHERE auth_phone = p_auth_phone);
    SET p_auth_idx = 0, p_block_endDate = '';
    IF v_block > NOW() THEN
        SET p_auth_count = (SELECT COUNT(*) FROM auth WHERE auth_phone = p_auth_phone AND regdate > NOW() - INTERVAL 1 DAY) + 1;
        SET p_block_endDate = DATE_FORMAT(v_block, '%Y-%m-%d %H:%i:%s'), p_result = -50001;
        LEAVE proc;
    END IF;
    SET p_auth_count = (SELECT COUNT(*) FROM auth WHERE auth_phone = p_auth_phone
                        AND regdate > GREATEST(NOW() - INTERVAL 1 DAY, COALESCE(v_block, '1900-01-01'))) + 1;
    IF p_auth_count > 5 THEN
        CALL sp_Auth_Block(p_auth_phone, p_block_endDate);
        SET p_result = -50001;
        LEAVE proc;
    END IF;
    INSERT INTO auth (auth_type, auth_phone, auth_num, auth_count) VALUES (p_auth_type, p_auth_phone, p_auth_num, p_auth_count);
    SET p_auth_idx = LAST_INSERT_ID(), p_result = 1;
END$$

-- 인증번호 확인 (보낸 뒤 3분 안). 틀리면 fail_count 를 세고, 6번째 틀리면 전화번호를 1시간 차단
DROP PROCEDURE IF EXISTS Usp_Web_Set_Auth_CheckProcess$$
CREATE PROCEDURE Usp_Web_Set_Auth_CheckProcess(IN p_auth_idx INT, IN p_auth_type VARCHAR(10), IN p_auth_phone VARCHAR(20), IN p_auth_num VARCHAR(10),
    OUT p_auth_count INT, OUT p_block_endDate VARCHAR(20), OUT p_result INT)
proc: BEGIN
    DECLARE v_block DATETIME;
    DECLARE v_num VARCHAR(10);
    DECLARE v_regdate DATETIME;
    SET v_block = (SELECT block_endDate FROM auth_block WHERE auth_phone = p_auth_phone);
    SELECT auth_num, regdate, fail_count INTO v_num, v_regdate, p_auth_count FROM auth WHERE auth_idx = p_auth_idx AND auth_phone = p_auth_phone;
    SET p_auth_count = COALESCE(p_auth_count, 0), p_block_endDate = '';
    IF v_block > NOW() THEN
        SET p_block_endDate = DATE_FORMAT(v_block, '%Y-%m-%d %H:%i:%s'), p_result = -50001;
        LEAVE proc;
    END IF;
    IF v_num IS NULL THEN SET p_result = -50012; LEAVE proc; END IF;
    IF v_regdate < NOW() - INTERVAL 3 MINUTE THEN SET p_result = -50011; LEAVE proc; END IF;
    IF v_num <> COALESCE(p_auth_num, '') THEN
        SET p_auth_count = p_auth_count + 1;
        UPDATE auth SET fail_count = p_auth_count WHERE auth_idx = p_auth_idx;
        IF p_auth_count > 5 THEN
            CALL sp_Auth_Block(p_auth_phone, p_block_endDate);
            SET p_result = -50001;
        ELSE
            SET p_result = -50010;
        END IF;
        LEAVE proc;
    END IF;
    UPDATE auth SET confirm_yn = 'Y', confirm_date = COALESCE(confirm_date, NOW()) WHERE auth_idx = p_auth_idx;
    SET p_result = 1;
END$$

-- 확인된 인증번호인지 (auth_idx, 전화번호, 번호가 맞고 확인 뒤 30분 안)
DROP PROCEDURE IF EXISTS Usp_Web_Get_Auth_Check$$
CREATE PROCEDURE Usp_Web_Get_Auth_Check(IN p_auth_idx INT, IN p_auth_phone VARCHAR(20), IN p_auth_num VARCHAR(10), OUT p_result INT)
BEGIN
    DECLARE v_num VARCHAR(10);
    DECLARE v_confirm DATETIME;
    SELECT auth_num, confirm_date INTO v_num, v_confirm FROM auth
    WHERE auth_idx = p_auth_idx AND auth_phone = p_auth_phone AND confirm_yn = 'Y';
    SET p_result = CASE WHEN v_num IS NULL THEN -50012
                        WHEN v_num <> COALESCE(p_auth_num, '') THEN -50010
                        WHEN v_confirm < NOW() - INTERVAL 30 MINUTE THEN -50011
                        ELSE 1 END;
END$$

-- 회원가입. 회원(임시회원, 탈퇴 신청 아닌)이 있는 전화번호는 -60003; 탈퇴한 회원의 전화번호는 새 회원으로 재가입
DROP PROCEDURE IF EXISTS Usp_Web_Set_Userinfo_Insert$$
CREATE PROCEDURE Usp_Web_Set_Userinfo_Insert(IN p_pwd VARCHAR(100), IN p_phone VARCHAR(20), IN p_birth_year VARCHAR(4), IN p_birth_month VARCHAR(2),
    IN p_birth_day VARCHAR(2), IN p_email VARCHAR(100), IN p_sex VARCHAR(1), IN p_addr VARCHAR(200), IN p_device_id VARCHAR(200),
    IN p_app_id VARCHAR(500), IN p_os_type VARCHAR(10), OUT p_u_idx_out INT, OUT p_result INT)
proc: BEGIN
    DECLARE v_salt CHAR(32) DEFAULT MD5(UUID());
    SET p_u_idx_out = 0;
    IF EXISTS (SELECT 1 FROM userinfo WHERE phone = p_phone AND u_status NOT IN (0, 2)) THEN SET p_result = -60003; LEAVE proc; END IF;
    INSERT INTO userinfo (pwd_salt, pwd_hash, phone, birth_Year, birth_Month, birth_Day, email, sex, addr, device_id, app_id, os_type, u_status)
    VALUES (v_salt, SHA2(CONCAT(v_salt, p_pwd), 256), p_phone, COALESCE(p_birth_year, ''), COALESCE(p_birth_month, ''), COALESCE(p_birth_day, ''),
            COALESCE(p_email, ''), COALESCE(p_sex, ''), COALESCE(p_addr, ''), COALESCE(p_device_id, ''), COALESCE(p_app_id, ''), COALESCE(p_os_type, ''), 1);
    SET p_u_idx_out = LAST_INSERT_ID(), p_result = 1;
END$$

-- 로그인: 전화번호의 회원, 비밀번호, 상태(1 만). new_phone 이 있으면 회원의 전화번호가 된다
DROP PROCEDURE IF EXISTS Usp_Web_Set_Userinfo_Login$$
CREATE PROCEDURE Usp_Web_Set_Userinfo_Login(IN p_pwd VARCHAR(100), IN p_phone VARCHAR(20), IN p_new_phone VARCHAR(20), IN p_device_id VARCHAR(200),
    IN p_app_id VARCHAR(500), IN p_os_type VARCHAR(10), OUT p_u_idx_out INT, OUT p_result INT)
proc: BEGIN
    DECLARE v_member INT;
    DECLARE v_ok INT;
    DECLARE v_status INT;
    SELECT u_idx, pwd_hash = SHA2(CONCAT(pwd_salt, p_pwd), 256), u_status INTO v_member, v_ok, v_status
    FROM userinfo WHERE phone = p_phone AND u_status <> 0 ORDER BY u_idx DESC LIMIT 1;
    SET p_u_idx_out = 0;
    IF v_member IS NULL THEN SET p_result = -60001; LEAVE proc; END IF;
    IF NOT COALESCE(v_ok, 0) THEN SET p_result = -60002; LEAVE proc; END IF;
    IF v_status <> 1 THEN SET p_result = -60004; LEAVE proc; END IF;
    IF COALESCE(p_new_phone, '') <> '' AND p_new_phone <> p_phone THEN
        IF EXISTS (SELECT 1 FROM userinfo WHERE phone = p_new_phone AND u_status <> 0) THEN SET p_result = -60003; LEAVE proc; END IF;
        UPDATE userinfo SET phone = p_new_phone WHERE u_idx = v_member;
    END IF;
    UPDATE userinfo SET device_id = COALESCE(NULLIF(p_device_id, ''), device_id), app_id = COALESCE(p_app_id, app_id), os_type = COALESCE(NULLIF(p_os_type, ''), os_type)
    WHERE u_idx = v_member;
    SET p_u_idx_out = v_member, p_result = 1;
END$$

-- 임시회원 -> 회원 (같은 u_idx)
DROP PROCEDURE IF EXISTS Usp_Web_Set_Userinfo_Tempuser_Join$$
CREATE PROCEDURE Usp_Web_Set_Userinfo_Tempuser_Join(IN p_u_idx INT, IN p_pwd VARCHAR(100), IN p_phone VARCHAR(20), IN p_birth_year VARCHAR(4),
    IN p_birth_month VARCHAR(2), IN p_birth_day VARCHAR(2), IN p_email VARCHAR(100), IN p_sex VARCHAR(1), IN p_addr VARCHAR(200),
    IN p_device_id VARCHAR(200), IN p_app_id VARCHAR(500), IN p_os_type VARCHAR(10), OUT p_result INT)
proc: BEGIN
    DECLARE v_status INT;
    DECLARE v_salt CHAR(32) DEFAULT MD5(UUID());
    SET v_status = (SELECT u_status FROM userinfo WHERE u_idx = p_u_idx);
    IF v_status IS NULL THEN SET p_result = -60001; LEAVE proc; END IF;
    IF v_status <> 0 THEN SET p_result = -60005; LEAVE proc; END IF;
    IF EXISTS (SELECT 1 FROM userinfo WHERE phone = p_phone AND u_status <> 0) THEN SET p_result = -60003; LEAVE proc; END IF;
    UPDATE userinfo SET pwd_salt = v_salt, pwd_hash = SHA2(CONCAT(v_salt, p_pwd), 256), phone = p_phone,
        birth_Year = COALESCE(p_birth_year, ''), birth_Month = COALESCE(p_birth_month, ''), birth_Day = COALESCE(p_birth_day, ''),
        email = COALESCE(p_email, ''), sex = COALESCE(p_sex, ''), addr = COALESCE(p_addr, ''),
        device_id = COALESCE(NULLIF(p_device_id, ''), device_id), app_id = COALESCE(p_app_id, app_id), os_type = COALESCE(NULLIF(p_os_type, ''), os_type),
        u_status = 1
    WHERE u_idx = p_u_idx;
    SET p_result = 1;
END$$

-- 임시회원의 기기를 기존 회원(전화번호, 비밀번호)에게 넘긴다. 회원의 u_idx 를 돌려준다
DROP PROCEDURE IF EXISTS Usp_Web_Set_Userinfo_Tempuser_Transfer$$
CREATE PROCEDURE Usp_Web_Set_Userinfo_Tempuser_Transfer(IN p_u_idx INT, IN p_pwd VARCHAR(100), IN p_phone VARCHAR(20), IN p_new_phone VARCHAR(20),
    IN p_device_id VARCHAR(200), IN p_app_id VARCHAR(500), IN p_os_type VARCHAR(10), OUT p_u_idx_out INT, OUT p_result INT)
proc: BEGIN
    DECLARE v_temp_status INT;
    DECLARE v_device VARCHAR(200);
    SELECT u_status, device_id INTO v_temp_status, v_device FROM userinfo WHERE u_idx = p_u_idx;
    SET p_u_idx_out = 0;
    IF v_temp_status IS NULL THEN SET p_result = -60001; LEAVE proc; END IF;
    IF v_temp_status <> 0 THEN SET p_result = -60005; LEAVE proc; END IF;
    -- 회원 로그인과 같은 규칙으로 기기를 회원에게 넘긴다
    CALL Usp_Web_Set_Userinfo_Login(p_pwd, p_phone, p_new_phone, COALESCE(NULLIF(p_device_id, ''), v_device), p_app_id, p_os_type, p_u_idx_out, p_result);
END$$

-- 푸시 app_id 변경
DROP PROCEDURE IF EXISTS Usp_Web_Set_Appid_update$$
CREATE PROCEDURE Usp_Web_Set_Appid_update(IN p_u_idx INT, IN p_app_id VARCHAR(500), OUT p_result INT)
BEGIN
    UPDATE userinfo SET app_id = COALESCE(p_app_id, '') WHERE u_idx = p_u_idx;
    SET p_result = IF(EXISTS (SELECT 1 FROM userinfo WHERE u_idx = p_u_idx), 1, -60001);
END$$

-- 앱 설정: 빈 값이 아닌 플래그만 바꾼다
DROP PROCEDURE IF EXISTS Usp_Web_Set_User_Config_Update$$
CREATE PROCEDURE Usp_Web_Set_User_Config_Update(IN p_u_idx INT, IN p_isNotice VARCHAR(1), IN p_isPush VARCHAR(1),
    IN p_isAutoExchangeCoin VARCHAR(1), IN p_isAutoCheckin VARCHAR(1), OUT p_result INT)
BEGIN
    UPDATE userinfo SET isNotice = COALESCE(NULLIF(p_isNotice, ''), isNotice), isPush = COALESCE(NULLIF(p_isPush, ''), isPush),
        isAutoExchangeCoin = COALESCE(NULLIF(p_isAutoExchangeCoin, ''), isAutoExchangeCoin),
        isAutoCheckin = COALESCE(NULLIF(p_isAutoCheckin, ''), isAutoCheckin)
    WHERE u_idx = p_u_idx;
    SET p_result = IF(EXISTS (SELECT 1 FROM userinfo WHERE u_idx = p_u_idx), 1, -60001);
END$$

-- 코인 자동 전환 설정 (isAutoExchangeCoin)
DROP PROCEDURE IF EXISTS Usp_Web_Set_CoinAutoExchange_Update$$
CREATE PROCEDURE Usp_Web_Set_CoinAutoExchange_Update(IN p_u_idx INT, IN p_coin_auto_exchange VARCHAR(1), OUT p_result INT)
BEGIN
    UPDATE userinfo SET isAutoExchangeCoin = COALESCE(NULLIF(p_coin_auto_exchange, ''), isAutoExchangeCoin) WHERE u_idx = p_u_idx;
    SET p_result = IF(EXISTS (SELECT 1 FROM userinfo WHERE u_idx = p_u_idx), 1, -60001);
END$$

-- 홀드: 전화번호의 회원(u_status 1)을 -30007 로
DROP PROCEDURE IF EXISTS Usp_Web_Set_Userinfo_Hold$$
CREATE PROCEDURE Usp_Web_Set_Userinfo_Hold(IN p_phone VARCHAR(20), OUT p_result INT)
proc: BEGIN
    DECLARE v_u_idx INT;
    DECLARE v_status INT;
    SELECT u_idx, u_status INTO v_u_idx, v_status FROM userinfo WHERE phone = p_phone AND u_status <> 0 ORDER BY u_idx DESC LIMIT 1;
    IF v_u_idx IS NULL THEN SET p_result = -60001; LEAVE proc; END IF;
    IF v_status <> 1 THEN SET p_result = -60004; LEAVE proc; END IF;
    UPDATE userinfo SET u_status = -30007 WHERE u_idx = v_u_idx;
    SET p_result = 1;
END$$

-- 임시 비밀번호: 확인된 인증번호의 전화번호 회원의 비밀번호를 새 임시 비밀번호(8자)로
DROP PROCEDURE IF EXISTS Usp_Web_Set_Userinfo_TempPassword_update$$
CREATE PROCEDURE Usp_Web_Set_Userinfo_TempPassword_update(IN p_auth_idx INT, IN p_auth_phone VARCHAR(20), IN p_auth_num VARCHAR(10),
    OUT p_tempPassword VARCHAR(20), OUT p_result INT)
proc: BEGIN
    DECLARE v_u_idx INT;
    DECLARE v_salt CHAR(32) DEFAULT MD5(UUID());
    SET p_tempPassword = '';
    CALL Usp_Web_Get_Auth_Check(p_auth_idx, p_auth_phone, p_auth_num, p_result);
    IF p_result <> 1 THEN LEAVE proc; END IF;
    SET v_u_idx = (SELECT MAX(u_idx) FROM userinfo WHERE phone = p_auth_phone AND u_status <> 0);
    IF v_u_idx IS NULL THEN SET p_result = -60001; LEAVE proc; END IF;
    SET p_tempPassword = LEFT(MD5(UUID()), 8);
    UPDATE userinfo SET pwd_salt = v_salt, pwd_hash = SHA2(CONCAT(v_salt, p_tempPassword), 256) WHERE u_idx = v_u_idx;
    SET p_result = 1;
END$$

-- 회원(임시회원 아닌)의 비밀번호 확인: 1, -60001 회원 없음, -60002 비밀번호 불일치
DROP FUNCTION IF EXISTS fn_user_password$$
CREATE FUNCTION fn_user_password(p_u_idx INT, p_pwd VARCHAR(100)) RETURNS INT NOT DETERMINISTIC READS SQL DATA
BEGIN
    DECLARE v_ok INT;
    IF NOT EXISTS (SELECT 1 FROM userinfo WHERE u_idx = p_u_idx AND u_status <> 0) THEN RETURN -60001; END IF;
    SET v_ok = (SELECT pwd_hash = SHA2(CONCAT(pwd_salt, p_pwd), 256) FROM userinfo WHERE u_idx = p_u_idx);
    RETURN IF(COALESCE(v_ok, 0), 1, -60002);
END$$

-- 비밀번호 변경 (이전 비밀번호가 맞아야 한다)
DROP PROCEDURE IF EXISTS Usp_Web_Set_Userinfo_Password_update$$
CREATE PROCEDURE Usp_Web_Set_Userinfo_Password_update(IN p_u_idx INT, IN p_pwd VARCHAR(100), IN p_newPwd VARCHAR(100), OUT p_result INT)
proc: BEGIN
    DECLARE v_salt CHAR(32) DEFAULT MD5(UUID());
    SET p_result = fn_user_password(p_u_idx, p_pwd);
    IF p_result <> 1 THEN LEAVE proc; END IF;
    UPDATE userinfo SET pwd_salt = v_salt, pwd_hash = SHA2(CONCAT(v_salt, p_newPwd), 256) WHERE u_idx = p_u_idx;
    SET p_result = 1;
END$$

-- 회원 정보 변경 (성별, 생년월일, 주소). 넘어오지 않은 값은 그대로
DROP PROCEDURE IF EXISTS Usp_Web_Set_Userinfo_update$$
CREATE PROCEDURE Usp_Web_Set_Userinfo_update(IN p_u_idx INT, IN p_sex VARCHAR(1), IN p_birth_Year VARCHAR(4), IN p_birth_Month VARCHAR(2),
    IN p_birth_Day VARCHAR(2), IN p_addr VARCHAR(200), OUT p_result INT)
BEGIN
    UPDATE userinfo SET sex = COALESCE(p_sex, sex), birth_Year = COALESCE(p_birth_Year, birth_Year), birth_Month = COALESCE(p_birth_Month, birth_Month),
        birth_Day = COALESCE(p_birth_Day, birth_Day), addr = COALESCE(p_addr, addr)
    WHERE u_idx = p_u_idx AND u_status <> 0;
    SET p_result = IF(EXISTS (SELECT 1 FROM userinfo WHERE u_idx = p_u_idx AND u_status <> 0), 1, -60001);
END$$

-- 탈퇴 신청: 비밀번호가 맞으면 u_status 2, 7일 뒤 삭제 (deleteDate)
DROP PROCEDURE IF EXISTS Usp_Web_Set_User_Leave$$
CREATE PROCEDURE Usp_Web_Set_User_Leave(IN p_u_idx INT, IN p_pwd VARCHAR(100), OUT p_deleteDate VARCHAR(20), OUT p_result INT)
proc: BEGIN
    SET p_deleteDate = '';
    SET p_result = fn_user_password(p_u_idx, p_pwd);
    IF p_result <> 1 THEN LEAVE proc; END IF;
    UPDATE userinfo SET u_status = 2, DeleteRequestDate = COALESCE(DeleteRequestDate, NOW()),
        DeleteCompleteDate = COALESCE(DeleteCompleteDate, NOW() + INTERVAL 7 DAY)
    WHERE u_idx = p_u_idx;
    SET p_deleteDate = (SELECT DATE_FORMAT(DeleteCompleteDate, '%Y-%m-%d %H:%i:%s') FROM userinfo WHERE u_idx = p_u_idx);
    SET p_result = 1;
END$$

-- 우편번호
DROP PROCEDURE IF EXISTS usp_Web_Get_ZipCode_List$$
CREATE PROCEDURE usp_Web_Get_ZipCode_List()
BEGIN
    SELECT zipcode, si, gu, dong FROM zipcode ORDER BY si, gu, dong;
END$$

DROP PROCEDURE IF EXISTS usp_Web_Get_ZipCode_Si_List$$
CREATE PROCEDURE usp_Web_Get_ZipCode_Si_List()
BEGIN
    SELECT DISTINCT si FROM zipcode ORDER BY si;
END$$

DROP PROCEDURE IF EXISTS usp_Web_Get_ZipCode_GU_List$$
CREATE PROCEDURE usp_Web_Get_ZipCode_GU_List(IN p_si VARCHAR(50))
BEGIN
    SELECT DISTINCT gu FROM zipcode WHERE si = p_si ORDER BY gu;
END$$

DELIMITER ;
