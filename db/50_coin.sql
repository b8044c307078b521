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

DELIMITER ;
