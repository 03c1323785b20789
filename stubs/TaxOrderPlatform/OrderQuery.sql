-- The platform stand-in's state for the till's lookups (stubs/TaxOrderPlatform): the appliance ERP's stock per sales
-- department, goods, model and warehouse (XSBMKC 销售部门库存, PSZXKC 配送中心库存), and the group-buy vouchers (团购单)
-- with their goods and prices.
CREATE TABLE IF NOT EXISTS JDERP_KC (BMDM VARCHAR(20) NOT NULL, SPCODE VARCHAR(40) NOT NULL, SPJX INT NOT NULL DEFAULT 0,
  CKDD VARCHAR(40), XSBMKC INT DEFAULT 0, PSZXKC INT DEFAULT 0);
CREATE TABLE IF NOT EXISTS CX_TGD (JLBH VARCHAR(64) NOT NULL, FDBH INT, SP_ID INT NOT NULL, LSDJ DECIMAL(14,2), TGDJ DECIMAL(14,2),
  XSSL DECIMAL(14,3));
