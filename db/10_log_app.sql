-- 로그, 앱 버전
DELIMITER $$

DROP PROCEDURE IF EXISTS Usp_Web_Log_insert$$
CREATE PROCEDURE Usp_Web_Log_insert(IN p_error_code INT, IN p_result TEXT, IN p_message TEXT, IN p_site VARCHAR(20), IN p_kind VARCHAR(50),
    IN p_path VARCHAR(200), IN p_form TEXT, IN p_query TEXT, IN p_ip VARCHAR(50))
BEGIN
    INSERT INTO web_log (error_code, result, message, site, kind, path, form, query, ip)
    VALUES (p_error_code, p_result, p_message, p_site, p_kind, p_path, p_form, p_query, p_ip);
END$$

DROP PROCEDURE IF EXISTS Usp_Web_Get_Log_list$$
CREATE PROCEDURE Usp_Web_Get_Log_list(IN p_url VARCHAR(200))
BEGIN
    SELECT log_idx, error_code, result, message, site, kind, path, form, query, ip, regdate
    FROM web_log
    WHERE path LIKE CONCAT('%', COALESCE(p_url, ''), '%')
    ORDER BY log_idx DESC
    LIMIT 100;
END$$

DROP PROCEDURE IF EXISTS Usp_Web_Get_AppVersionCheck$$
CREATE PROCEDURE Usp_Web_Get_AppVersionCheck(IN p_os_type VARCHAR(10))
BEGIN
    SELECT version, version_update_date, version_description, os_type, version_status, version_display
    FROM app_version
    WHERE os_type = p_os_type
    ORDER BY version_update_date DESC, version_idx DESC
    LIMIT 1;
END$$

DELIMITER ;
