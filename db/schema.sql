-- 日締めタスクが使うテーブル（使う列とキーのみ）
DROP TABLE IF EXISTS M_SYSTEM, M_LINE, T_ORDER, T_PRINT, T_LOG;

CREATE TABLE M_SYSTEM (
    KEY_ID     VARCHAR(50) PRIMARY KEY,
    VAL        VARCHAR(200),
    UPDATED    TIMESTAMP,
    UPDATED_BY VARCHAR(50)
);

CREATE TABLE M_LINE (
    PROC_NO    CHAR(2),
    LINE_NO    CHAR(2),
    SHIP_DATE  CHAR(8),
    UPDATED    TIMESTAMP,
    UPDATED_BY VARCHAR(50),
    PRIMARY KEY (PROC_NO, LINE_NO)
);

CREATE TABLE T_ORDER (
    ORDER_NO VARCHAR(20) PRIMARY KEY
);

CREATE TABLE T_PRINT (
    ORDER_NO   VARCHAR(20) PRIMARY KEY,
    SEND_ST    INTEGER,
    RK_SEND_ST INTEGER,
    SHIP_DATE  CHAR(8)
);

CREATE TABLE T_LOG (
    CREATED TIMESTAMP
);

-- フォルダは実行ファイルのフォルダからの相対パス
INSERT INTO M_SYSTEM (KEY_ID, VAL) VALUES
    ('SYS_CLOSE_CY', '60'),
    ('SYS_RESULT_SAVE_DAYS', '30'),
    ('SYS_DUMP_SAVE_PATH', '../dump'),
    ('SYS_DUMP_SAVE_DAYS', '7'),
    ('YM_SAVE_FOLDER', '../data/ym'),
    ('JP_SAVE_FOLDER', '../data/jp'),
    ('SB_SAVE_FOLDER', '../data/sb'),
    ('SN_SAVE_FOLDER', '../data/sn'),
    ('SYS_DAYCLOSE_REQ', '0'),
    ('SYS_AUTO_DAYCLOSE', '0'),
    ('SYS_DAYCLOSE_TM', '02:00'),
    ('SYS_NEXT_DAYCLOSE_TM', ''),
    ('SYS_REBOOT_REQ', '0'),
    ('SYS_AUTO_REBOOT', '0'),
    ('SYS_REBOOT_TM', '03:00'),
    ('SYS_NEXT_REBOOT_TM', ''),
    ('SYS_SSM_PROFILE', 'default'),
    ('SYS_SSM_TARGET_ID', 'i-sortcd'),
    ('SYS_SSM_REMOTE_PORT', '8000'),
    ('SYS_SSM_LOCAL_PORT', '9001'),
    ('SYS_SORTCD_SAVE_FOLDER', '../sortcd'),
    ('SYS_SORTCD_URL', 'http://localhost:9001/');
