-- State of the e-invoice scan stand-in (stubs/CYInterface_DZFP): the scans it was given, one row per till and record.
CREATE TABLE IF NOT EXISTS DZFP_SCAN (
  OPERATER  VARCHAR(40) NOT NULL,
  ORDERNO   VARCHAR(40) NOT NULL,
  CONTENT   VARCHAR(2000),
  SJ        DATETIME,
  PRIMARY KEY (OPERATER, ORDERNO)
);
