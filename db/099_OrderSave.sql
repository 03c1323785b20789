-- OrderService, whole-order saving (see 006_OrderSave.sql): the columns its jobs read from tables that a later
-- part creates in full (VELLAVAN, db/010_PosSession.sql), so this file loads after them.

-- 款台的销售类型（3 移动，4 自助，5 OMS，6 CRM 管理，其他 POS）
ALTER TABLE VELLAVAN ADD COLUMN IF NOT EXISTS XSLX INT;
