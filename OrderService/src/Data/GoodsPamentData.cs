/*
 * Holds the per-line amounts and ratios in a plain mutable record. Each private field is read and
 * written straight through a property, with no validation, no computed values and no link between
 * fields. Int fields start at 0 and goodsGuid starts null until a caller sets them, so keeping the
 * amounts consistent with each other is up to whoever fills the object.
 */
namespace OrderService.Data
{
    public class GoodsPamentData
    {
        private int id;
        private string goodsGuid;
        private int inx;
        private int tckInx;
        private int skje;
        private int yhje;
        private int yyje;
        private int kfqje;
        private int djje;
        private int goodsId;
        private int deptId;
        private int goodsCJFTJE;
        /// <summary>
        /// Only yqbl and shareRate are double while every amount is int, so arithmetic that mixes
        /// them yields a double and needs an explicit cast to go back into an int property.
        /// </summary>
        private double yqbl;
        private double shareRate;//分摊佣金比例

        public int Id
        {
            get
            {
                return id;
            }

            set
            {
                id = value;
            }
        }

        public string GoodsGuid
        {
            get
            {
                return goodsGuid;
            }

            set
            {
                goodsGuid = value;
            }
        }

        public int Inx
        {
            get
            {
                return inx;
            }

            set
            {
                inx = value;
            }
        }

        public int TckInx
        {
            get
            {
                return tckInx;
            }

            set
            {
                tckInx = value;
            }
        }

        public int Skje
        {
            get
            {
                return skje;
            }

            set
            {
                skje = value;
            }
        }

        public int Yyje
        {
            get
            {
                return yyje;
            }

            set
            {
                yyje = value;
            }
        }

        public int Kfqje
        {
            get
            {
                return kfqje;
            }

            set
            {
                kfqje = value;
            }
        }

        public int Djje
        {
            get
            {
                return djje;
            }

            set
            {
                djje = value;
            }
        }

        public int GoodsId
        {
            get
            {
                return goodsId;
            }

            set
            {
                goodsId = value;
            }
        }

        public int DeptId
        {
            get
            {
                return deptId;
            }

            set
            {
                deptId = value;
            }
        }

        /// <summary>
        /// Expression-bodied accessors; it behaves exactly like the longer get/set blocks around
        /// it.
        /// </summary>
        public int Yhje { get => yhje; set => yhje = value; }
        public int GoodsCJFTJE
        {
            get
            {
                return goodsCJFTJE;
            }

            set
            {
                goodsCJFTJE = value;
            }
        }

        public double Yqbl
        {
            get
            {
                return yqbl;
            }

            set
            {
                yqbl = value;
            }
        }
        /// <summary>
        /// The public name is ShareRare while the backing field is shareRate, so anything that
        /// binds by property name, such as reflection or JSON mapping, has to use ShareRare.
        /// </summary>
        public double ShareRare { get => shareRate; set => shareRate = value; }
    }
}
