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

DELIMITER ;
