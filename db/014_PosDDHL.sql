-- The order backflow of cyapi/pos/common POS_DDHL (OrderCommProc.BackgroundThreadPostOrder -> DOPostOrdertoZT): the
-- order, as OrderDB.GetOrderInfoAll loads it, goes to the tax-order platform. Columns that loading reads; loaded after
-- the files that create these tables (010 SKFS, 012 SPXX, 014 the order tables).

ALTER TABLE SKTORDER_PAY_DJD ADD COLUMN IF NOT EXISTS DJDH VARCHAR(64);
