-- 타임월렛 스키마 (MariaDB, utf8mb4)
--
-- 프로시저 규칙
--   * 파라미터 이름은 p_ + 호출하는 Dac 메서드의 인자 이름, 반환값이 int 인 메서드는 마지막 OUT p_result.
--   * 리스트는 p_page 를 받고 OUT p_totalpage 를 돌려준다 (한 페이지 10건).
--   * 결과 코드: 1 성공, 그 밖에는 음수
--       -50001 인증 요청 과다로 차단된 전화번호 (block_endDate 까지)
--       -50010 인증번호 불일치     -50011 인증 시간 초과     -50012 인증 정보 없음
--       -60001 회원 없음           -60002 비밀번호 불일치    -60003 이미 가입된 전화번호
--       -60004 로그인할 수 없는 회원 상태 (휴면, 정지, 탈퇴)  -60005 임시회원 아님
--       -70001 등록되지 않은 비콘, 가맹점   -70002 열린 체크인이 아님 (인증키 불일치)
--       -70003 min 부족            -70004 코인 부족          -70005 가맹점 비밀번호 불일치
--       -70006 쿠폰 수량 없음, 기간 아님   -70007 사용할 수 없는 쿠폰 (남의 쿠폰, 다른 가맹점, 사용됨, 만료)
--       -70008 리뷰 작성 대상 아님 (체류 이력 없음)   -70009 이미 작성한 리뷰   -70010 작성자 아님, 없는 리뷰
--       -70011 없는 기부 캠페인    -70012 잘못된 값 (0 이하 수량, 빈 목록)
--   * 내역 kind: history_min  stay (+체류), exchange (-코인 교환)
--               history_coin welcome, exchange (+), use (-가맹점 사용), coupon (-쿠폰 교환), donation (-기부)
--   * u_status: 0 임시회원, 1 회원, 2 탈퇴 신청, -30006 휴면, -30007 홀드, -30008 정지 (EnumMgr.ErrorCode.LZP_USER_*)

SET NAMES utf8mb4;

-- 로그
CREATE TABLE web_log (
    log_idx INT AUTO_INCREMENT PRIMARY KEY,
    error_code INT NOT NULL,
    result TEXT,
    message TEXT,
    site VARCHAR(20),
    kind VARCHAR(50),
    path VARCHAR(200),
    form TEXT,
    query TEXT,
    ip VARCHAR(50),
    regdate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    INDEX ix_web_log_path (path)
);

-- 앱 버전
CREATE TABLE app_version (
    version_idx INT AUTO_INCREMENT PRIMARY KEY,
    os_type VARCHAR(10) NOT NULL,
    version VARCHAR(20) NOT NULL,
    version_update_date DATETIME NOT NULL,
    version_description VARCHAR(500) NOT NULL DEFAULT '',
    version_status VARCHAR(10) NOT NULL DEFAULT '',
    version_display VARCHAR(10) NOT NULL DEFAULT '',
    INDEX ix_app_version_os (os_type, version_update_date)
);

-- 회원 (비밀번호는 솔트 + SHA2 해시)
CREATE TABLE userinfo (
    u_idx INT AUTO_INCREMENT PRIMARY KEY,
    email VARCHAR(100) NOT NULL DEFAULT '',
    pwd_salt CHAR(32) NULL,
    pwd_hash CHAR(64) NULL,
    phone VARCHAR(20) NULL,
    device_id VARCHAR(200) NOT NULL DEFAULT '',
    app_id VARCHAR(500) NOT NULL DEFAULT '',
    os_type VARCHAR(10) NOT NULL DEFAULT '',
    u_status INT NOT NULL DEFAULT 0,
    regdate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    DeleteRequestDate DATETIME NULL,
    DeleteCompleteDate DATETIME NULL,
    addr VARCHAR(200) NOT NULL DEFAULT '',
    birth_Year VARCHAR(4) NOT NULL DEFAULT '',
    birth_Month VARCHAR(2) NOT NULL DEFAULT '',
    birth_Day VARCHAR(2) NOT NULL DEFAULT '',
    sex VARCHAR(1) NOT NULL DEFAULT '',
    `min` INT NOT NULL DEFAULT 0,
    coin INT NOT NULL DEFAULT 0,
    isNotice CHAR(1) NOT NULL DEFAULT 'Y',
    isPush CHAR(1) NOT NULL DEFAULT 'Y',
    isAutoExchangeCoin CHAR(1) NOT NULL DEFAULT 'N',
    isAutoCheckin CHAR(1) NOT NULL DEFAULT 'Y',
    INDEX ix_userinfo_phone (phone),
    INDEX ix_userinfo_device (device_id)
);

-- SMS 인증
CREATE TABLE auth (
    auth_idx INT AUTO_INCREMENT PRIMARY KEY,
    auth_type INT NOT NULL,
    auth_phone VARCHAR(20) NOT NULL,
    auth_num VARCHAR(10) NOT NULL,
    auth_count INT NOT NULL DEFAULT 1,
    fail_count INT NOT NULL DEFAULT 0,
    confirm_yn CHAR(1) NOT NULL DEFAULT 'N',
    confirm_date DATETIME NULL,
    regdate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    INDEX ix_auth_phone (auth_phone, regdate)
);

CREATE TABLE auth_block (
    auth_phone VARCHAR(20) PRIMARY KEY,
    block_endDate DATETIME NOT NULL
);

-- 우편번호
CREATE TABLE zipcode (
    zip_idx INT AUTO_INCREMENT PRIMARY KEY,
    zipcode VARCHAR(10) NOT NULL,
    si VARCHAR(50) NOT NULL,
    gu VARCHAR(50) NOT NULL,
    dong VARCHAR(100) NOT NULL DEFAULT '',
    INDEX ix_zipcode_si (si, gu)
);

-- 가맹점
CREATE TABLE shop_category (
    category_idx INT PRIMARY KEY,
    category_name VARCHAR(50) NOT NULL
);

CREATE TABLE shop (
    shop_idx INT AUTO_INCREMENT PRIMARY KEY,
    shop_name VARCHAR(100) NOT NULL,
    category_idx INT NOT NULL,
    shop_type VARCHAR(20) NOT NULL DEFAULT '',
    shop_addr VARCHAR(200) NOT NULL DEFAULT '',
    shop_tel VARCHAR(20) NOT NULL DEFAULT '',
    shop_intro VARCHAR(1000) NOT NULL DEFAULT '',
    latitude DECIMAL(10,7) NOT NULL,
    longitude DECIMAL(10,7) NOT NULL,
    shop_logo VARCHAR(300) NOT NULL DEFAULT '',
    shop_pwd CHAR(64) NOT NULL,
    min_per_coin INT NOT NULL,
    welcome_minute INT NOT NULL DEFAULT 0,
    welcome_coin INT NOT NULL DEFAULT 0,
    regdate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    INDEX ix_shop_category (category_idx)
);

CREATE TABLE shop_image (
    image_idx INT AUTO_INCREMENT PRIMARY KEY,
    shop_idx INT NOT NULL,
    image_url VARCHAR(300) NOT NULL,
    sort INT NOT NULL DEFAULT 0,
    INDEX ix_shop_image_shop (shop_idx)
);

CREATE TABLE beacon (
    beacon_idx INT AUTO_INCREMENT PRIMARY KEY,
    shop_idx INT NOT NULL,
    beacon_uuid VARCHAR(50) NOT NULL,
    major VARCHAR(10) NOT NULL,
    minor VARCHAR(10) NOT NULL,
    UNIQUE KEY ux_beacon (beacon_uuid, major, minor)
);

CREATE TABLE shop_bookmark (
    u_idx INT NOT NULL,
    shop_idx INT NOT NULL,
    regdate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    PRIMARY KEY (u_idx, shop_idx)
);

CREATE TABLE shop_review (
    review_idx INT AUTO_INCREMENT PRIMARY KEY,
    shop_idx INT NOT NULL,
    u_idx INT NOT NULL,
    grade INT NOT NULL,
    review_contents VARCHAR(1000) NOT NULL DEFAULT '',
    review_image VARCHAR(500) NOT NULL DEFAULT '',
    del_yn CHAR(1) NOT NULL DEFAULT 'N',
    regdate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    INDEX ix_shop_review_shop (shop_idx, del_yn),
    INDEX ix_shop_review_user (u_idx, shop_idx)
);

CREATE TABLE shop_review_report (
    report_idx INT AUTO_INCREMENT PRIMARY KEY,
    review_idx INT NOT NULL,
    u_idx INT NOT NULL,
    reason_category VARCHAR(20) NOT NULL DEFAULT '',
    reason_contents VARCHAR(1000) NOT NULL DEFAULT '',
    regdate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    INDEX ix_shop_review_report (review_idx)
);

-- 체류 (비콘 체크인 ~ 체크아웃)
CREATE TABLE shop_check (
    check_idx INT AUTO_INCREMENT PRIMARY KEY,
    u_idx INT NOT NULL,
    shop_idx INT NOT NULL,
    beacon_idx INT NOT NULL,
    check_certkey VARCHAR(64) NOT NULL,
    check_in_date DATETIME NOT NULL,
    last_update_date DATETIME NOT NULL,
    check_out_date DATETIME NULL,
    use_minute INT NOT NULL DEFAULT 0,
    add_coin INT NOT NULL DEFAULT 0,
    check_ip VARCHAR(50) NOT NULL DEFAULT '',
    la VARCHAR(20) NOT NULL DEFAULT '',
    lo VARCHAR(20) NOT NULL DEFAULT '',
    gps_enable VARCHAR(1) NOT NULL DEFAULT '',
    UNIQUE KEY ux_shop_check_key (check_certkey),
    INDEX ix_shop_check_user (u_idx, check_out_date),
    INDEX ix_shop_check_shop (shop_idx, u_idx)
);

-- 가맹점별 회원 min (acc_coin: 이 가맹점에서 받은 코인, welcome_yn: 웰컴 코인 지급 여부)
CREATE TABLE user_min (
    u_idx INT NOT NULL,
    shop_idx INT NOT NULL,
    `min` INT NOT NULL DEFAULT 0,
    acc_coin INT NOT NULL DEFAULT 0,
    welcome_yn CHAR(1) NOT NULL DEFAULT 'N',
    PRIMARY KEY (u_idx, shop_idx)
);

-- min 이동 내역 (min: 증감)
CREATE TABLE history_min (
    history_idx INT AUTO_INCREMENT PRIMARY KEY,
    u_idx INT NOT NULL,
    shop_idx INT NOT NULL,
    `min` INT NOT NULL,
    kind VARCHAR(20) NOT NULL,
    del_yn CHAR(1) NOT NULL DEFAULT 'N',
    regdate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    INDEX ix_history_min_user (u_idx, shop_idx)
);

-- 코인 이동 내역 (coin: 증감, ref_idx: 쿠폰, 기부 번호)
CREATE TABLE history_coin (
    history_idx INT AUTO_INCREMENT PRIMARY KEY,
    u_idx INT NOT NULL,
    shop_idx INT NOT NULL DEFAULT 0,
    coin INT NOT NULL,
    kind VARCHAR(20) NOT NULL,
    ref_idx INT NOT NULL DEFAULT 0,
    del_yn CHAR(1) NOT NULL DEFAULT 'N',
    regdate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    INDEX ix_history_coin_user (u_idx, shop_idx)
);

-- 쿠폰
CREATE TABLE coupon_master (
    coupon_master_idx INT AUTO_INCREMENT PRIMARY KEY,
    shop_idx INT NOT NULL,
    coupon_title VARCHAR(100) NOT NULL,
    coupon_category VARCHAR(20) NOT NULL DEFAULT '',
    coupon_contents VARCHAR(1000) NOT NULL DEFAULT '',
    coupon_image VARCHAR(300) NOT NULL DEFAULT '',
    coupon_coin INT NOT NULL,
    start_date DATETIME NOT NULL,
    end_date DATETIME NOT NULL,
    valid_days INT NOT NULL,
    total_count INT NOT NULL,
    issued_count INT NOT NULL DEFAULT 0,
    regdate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    INDEX ix_coupon_master_shop (shop_idx)
);

CREATE TABLE coupon (
    coupon_idx INT AUTO_INCREMENT PRIMARY KEY,
    coupon_master_idx INT NOT NULL,
    u_idx INT NOT NULL,
    shop_idx INT NOT NULL,
    exchange_date DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    expire_date DATETIME NOT NULL,
    use_yn CHAR(1) NOT NULL DEFAULT 'N',
    use_date DATETIME NULL,
    del_yn CHAR(1) NOT NULL DEFAULT 'N',
    INDEX ix_coupon_user (u_idx, del_yn)
);

-- 쿠폰 이동 내역 (kind: exchange, use)
CREATE TABLE history_coupon (
    history_idx INT AUTO_INCREMENT PRIMARY KEY,
    u_idx INT NOT NULL,
    coupon_idx INT NOT NULL,
    kind VARCHAR(20) NOT NULL,
    del_yn CHAR(1) NOT NULL DEFAULT 'N',
    regdate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    INDEX ix_history_coupon_user (u_idx)
);

-- 기부
CREATE TABLE donation (
    d_idx INT AUTO_INCREMENT PRIMARY KEY,
    d_title VARCHAR(100) NOT NULL,
    d_org VARCHAR(100) NOT NULL DEFAULT '',
    d_contents VARCHAR(2000) NOT NULL DEFAULT '',
    d_image VARCHAR(300) NOT NULL DEFAULT '',
    goal_coin INT NOT NULL,
    total_coin INT NOT NULL DEFAULT 0,
    start_date DATETIME NOT NULL,
    end_date DATETIME NOT NULL,
    regdate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE donation_history (
    dh_idx INT AUTO_INCREMENT PRIMARY KEY,
    d_idx INT NOT NULL,
    u_idx INT NOT NULL,
    coin INT NOT NULL,
    regdate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    INDEX ix_donation_history_d (d_idx),
    INDEX ix_donation_history_u (u_idx)
);

-- 게시판 (board_type 2: 공지사항), FAQ
CREATE TABLE board (
    board_idx INT AUTO_INCREMENT PRIMARY KEY,
    board_type INT NOT NULL,
    title VARCHAR(200) NOT NULL,
    contents TEXT NOT NULL,
    regdate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    INDEX ix_board_type (board_type, regdate)
);

CREATE TABLE faq (
    faq_idx INT AUTO_INCREMENT PRIMARY KEY,
    faq_category VARCHAR(20) NOT NULL DEFAULT '',
    question VARCHAR(500) NOT NULL,
    answer TEXT NOT NULL,
    sort INT NOT NULL DEFAULT 0
);

-- 두 좌표 사이 거리 (km)
DELIMITER $$
CREATE FUNCTION fn_distance(lat1 DOUBLE, lon1 DOUBLE, lat2 DOUBLE, lon2 DOUBLE) RETURNS DOUBLE DETERMINISTIC
BEGIN
    RETURN 6371 * 2 * ASIN(SQRT(POWER(SIN(RADIANS(lat2 - lat1) / 2), 2)
        + COS(RADIANS(lat1)) * COS(RADIANS(lat2)) * POWER(SIN(RADIANS(lon2 - lon1) / 2), 2)));
END$$

-- 위치 문자열 -> 좌표 (없거나 0, 숫자가 아니면 NULL)
CREATE FUNCTION fn_position(p_value VARCHAR(30)) RETURNS DOUBLE DETERMINISTIC
BEGIN
    DECLARE v VARCHAR(30) DEFAULT TRIM(COALESCE(p_value, ''));
    IF v NOT REGEXP '^-?[0-9]+(\\.[0-9]+)?$' THEN RETURN NULL; END IF;
    RETURN NULLIF(CAST(v AS DOUBLE), 0);
END$$
DELIMITER ;

-- 회원 정보 (AppController.GetUserInfoViewModel 이 읽는 열, 열린 체크인의 가맹점)
CREATE VIEW v_userinfo AS
SELECT u.u_idx, u.email, u.regdate, COALESCE(u.phone, '') AS phone, u.device_id, u.app_id, u.u_status,
       COALESCE(u.DeleteRequestDate, CAST('1900-01-01' AS DATETIME)) AS DeleteRequestDate,
       COALESCE(u.DeleteCompleteDate, CAST('1900-01-01' AS DATETIME)) AS DeleteCompleteDate,
       u.addr, u.birth_Year, u.birth_Month, u.birth_Day, u.sex, u.os_type, u.`min`, u.coin,
       COALESCE(s.shop_idx, 0) AS cafe_idx, COALESCE(s.shop_logo, '') AS cafe_logo,
       u.isNotice, u.isPush, u.isAutoExchangeCoin, u.isAutoCheckin
FROM userinfo u
LEFT JOIN shop_check c ON c.check_idx = (SELECT MAX(c2.check_idx) FROM shop_check c2 WHERE c2.u_idx = u.u_idx AND c2.check_out_date IS NULL)
LEFT JOIN shop s ON s.shop_idx = c.shop_idx;
