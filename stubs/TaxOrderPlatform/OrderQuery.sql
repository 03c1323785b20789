-- The platform stand-in's state for the till's lookups (stubs/TaxOrderPlatform): the appliance ERP's stock per sales
-- department, goods, model and warehouse (XSBMKC 销售部门库存, PSZXKC 配送中心库存), and the group-buy vouchers (团购单)
-- with their goods and prices.
CREATE TABLE IF NOT EXISTS JDERP_KC (BMDM VARCHAR(20) NOT NULL, SPCODE VARCHAR(40) NOT NULL, SPJX INT NOT NULL DEFAULT 0,
  CKDD VARCHAR(40), XSBMKC INT DEFAULT 0, PSZXKC INT DEFAULT 0);
CREATE TABLE IF NOT EXISTS CX_TGD (JLBH VARCHAR(64) NOT NULL, FDBH INT, SP_ID INT NOT NULL, LSDJ DECIMAL(14,2), TGDJ DECIMAL(14,2),
  XSSL DECIMAL(14,3));
-- The promotion service's calculation (op BFPLAT.CXSRV.CXRESULT.QUERY): the goods promotions of a store (促销单 CXDBH, its
-- line CXDINX and scheme CXFAID; a goods line gets amount × (1 − ZKL) off) and the presale rules (预售单 YSDBH, its kind
-- BJ_KDJ and description, one row per delivery date JZRQ; SP_ID NULL: every goods of the store).
CREATE TABLE IF NOT EXISTS CX_SPCX (CXDBH BIGINT NOT NULL, CXDINX INT NOT NULL DEFAULT 0, CXFAID BIGINT NOT NULL DEFAULT 0, FDBH INT NOT NULL,
  SP_ID INT NOT NULL, ZKL DECIMAL(6,4) NOT NULL, CXCONTENT VARCHAR(200));
CREATE TABLE IF NOT EXISTS CX_YSD (YSDBH BIGINT NOT NULL, FDBH INT NOT NULL, SP_ID INT, BJ_KDJ INT NOT NULL DEFAULT 0, DESCRIPTION VARCHAR(200),
  JZRQ DATE NOT NULL);
