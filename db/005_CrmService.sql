-- 005 CrmService: CRM 交易冲正记录 (CrmDeal.WriteCancelFile / UpdateStatus / ReadTrans / DeleteCancel)
-- CRMJYLX 见 CrmCancelType；VAL1 为 CRM 交易号，VAL2 为金额（分）；STATUS 0 待冲正，2 冲正中
CREATE TABLE IF NOT EXISTS CRMJYBZ (
  SKTNO    VARCHAR(20) NOT NULL,
  CRMJYLX  INT NOT NULL,
  JLBH     VARCHAR(20) NOT NULL,
  VAL1     INT,
  VAL2     INT,
  STATUS   INT DEFAULT 0,
  FWID     INT DEFAULT 0,
  KEY IX_CRMJYBZ (SKTNO, CRMJYLX, JLBH)
);
