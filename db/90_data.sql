-- 화면에서 입력하지 않는 데이터: 앱 버전, 우편번호, 가맹점, 쿠폰, 기부, 공지사항, FAQ
SET NAMES utf8mb4;

INSERT INTO app_version (os_type, version, version_update_date, version_description, version_status, version_display) VALUES
('android', '1.0.0', '2018-05-01 10:00:00', '첫 출시', 'N', 'N'),
('android', '1.2.0', '2018-09-01 10:00:00', '쿠폰, 기부 기능 추가', 'Y', 'Y'),
('ios', '1.1.0', '2018-08-15 10:00:00', '리뷰 사진 등록', 'Y', 'Y');

INSERT INTO zipcode (zipcode, si, gu, dong) VALUES
('06236', '서울특별시', '강남구', '역삼동'),
('06035', '서울특별시', '강남구', '신사동'),
('04044', '서울특별시', '마포구', '서교동'),
('03187', '서울특별시', '종로구', '세종로'),
('48094', '부산광역시', '해운대구', '우동'),
('47285', '부산광역시', '부산진구', '부전동'),
('13494', '경기도', '성남시 분당구', '삼평동');

INSERT INTO shop_category (category_idx, category_name) VALUES
(1, '카페'), (2, '음식점'), (3, '서점');

-- 가맹점 비밀번호: 1234, 5678, 0000 (SHA2 해시로 저장)
INSERT INTO shop (shop_idx, shop_name, category_idx, shop_type, shop_addr, shop_tel, shop_intro, latitude, longitude, shop_logo, shop_pwd, min_per_coin, welcome_minute, welcome_coin) VALUES
(1, '벨베리아 카페 강남점', 1, 'cafe', '서울특별시 강남구 역삼동 1', '02-000-0001', '머무는 시간이 코인이 되는 카페', 37.4979000, 127.0276000, 'http://127.0.0.1:10000/devstoreaccount1/velveria/logo/1.png', SHA2('1234', 256), 10, 30, 5),
(2, '타임 북카페 홍대점', 3, 'cafe', '서울특별시 마포구 서교동 2', '02-000-0002', '책과 함께 쉬어가는 곳', 37.5563000, 126.9236000, 'http://127.0.0.1:10000/devstoreaccount1/velveria/logo/2.png', SHA2('5678', 256), 20, 60, 10),
(3, '해운대 브런치', 2, 'food', '부산광역시 해운대구 우동 3', '051-000-0003', '바다가 보이는 브런치', 35.1631000, 129.1636000, 'http://127.0.0.1:10000/devstoreaccount1/velveria/logo/3.png', SHA2('0000', 256), 30, 0, 0);

INSERT INTO shop_image (shop_idx, image_url, sort) VALUES
(1, 'http://127.0.0.1:10000/devstoreaccount1/velveria/shop/1_1.png', 1),
(1, 'http://127.0.0.1:10000/devstoreaccount1/velveria/shop/1_2.png', 2),
(2, 'http://127.0.0.1:10000/devstoreaccount1/velveria/shop/2_1.png', 1),
(3, 'http://127.0.0.1:10000/devstoreaccount1/velveria/shop/3_1.png', 1);

INSERT INTO beacon (shop_idx, beacon_uuid, major, minor) VALUES
(1, 'E2C56DB5-DFFB-48D2-B060-D0F5A71096E0', '100', '1'),
(2, 'E2C56DB5-DFFB-48D2-B060-D0F5A71096E0', '100', '2'),
(3, 'E2C56DB5-DFFB-48D2-B060-D0F5A71096E0', '200', '1');

INSERT INTO coupon_master (shop_idx, coupon_title, coupon_category, coupon_contents, coupon_coin, start_date, end_date, valid_days, total_count) VALUES
(1, '아메리카노 1잔', '음료', '아메리카노 한 잔 무료', 3, '2018-01-01', '2099-12-31', 30, 100),
(1, '케이크 한 조각', '디저트', '조각 케이크 무료', 6, '2018-01-01', '2099-12-31', 30, 1),
(2, '음료 20% 할인', '음료', '모든 음료 20% 할인', 2, '2018-01-01', '2099-12-31', 14, 50),
(2, '지난 행사 쿠폰', '음료', '기간이 끝난 쿠폰', 1, '2018-01-01', '2018-12-31', 7, 10);

INSERT INTO donation (d_title, d_org, d_contents, goal_coin, start_date, end_date) VALUES
('아이들에게 책을', '희망도서관', '모은 코인으로 어린이 도서를 기증합니다.', 1000, '2018-01-01', '2099-12-31'),
('유기견 겨울나기', '행복보호소', '보호소 겨울 난방비를 지원합니다.', 500, '2018-01-01', '2099-12-31');

INSERT INTO board (board_type, title, contents, regdate) VALUES
(2, '타임월렛 서비스 오픈 안내', '타임월렛 서비스를 시작합니다.', '2018-05-01 09:00:00'),
(2, '쿠폰 기능 업데이트', '코인으로 쿠폰을 교환할 수 있습니다.', '2018-07-01 09:00:00'),
(2, '기부 캠페인 시작', '코인으로 기부에 참여해 보세요.', '2018-09-01 09:00:00'),
(1, '이벤트 당첨자 발표', '이벤트 게시판 글입니다.', '2018-09-10 09:00:00');

INSERT INTO faq (faq_category, question, answer, sort) VALUES
('coin', '코인은 어떻게 받나요?', '가맹점에 머문 시간(min)을 가맹점 비율에 따라 코인으로 교환합니다.', 1),
('coin', '자동 코인 전환이란?', '설정하면 체크아웃할 때 min 이 코인으로 자동 전환됩니다.', 2),
('coupon', '쿠폰은 어디서 쓰나요?', '쿠폰을 발행한 가맹점에서 비밀번호나 비콘으로 사용합니다.', 3),
('account', '비밀번호를 잊었어요', 'SMS 인증 후 임시 비밀번호를 메일로 받을 수 있습니다.', 4),
('account', '회원 탈퇴는 어떻게 하나요?', '마이월렛에서 비밀번호를 입력하고 탈퇴를 신청합니다.', 5),
('etc', '비콘이 잡히지 않아요', '블루투스가 켜져 있는지 확인해 주세요.', 6),
('etc', '기부는 어떻게 하나요?', '기부 캠페인에서 코인을 선택해 기부합니다.', 7),
('etc', '앱 푸시를 끄고 싶어요', '설정에서 푸시 알림을 끌 수 있습니다.', 8),
('etc', '가맹점 등록 문의', '고객센터로 문의해 주세요.', 9),
('etc', '리뷰는 언제 쓸 수 있나요?', '가맹점에 머문 뒤 리뷰를 쓸 수 있습니다.', 10),
('etc', 'min 은 사라지나요?', 'min 은 가맹점별로 쌓이며 코인으로 교환할 수 있습니다.', 11);
