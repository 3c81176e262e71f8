/*
 * Holds one goods record as a flat set of properties: identifiers, class, unit and price-book
 * links, several price, rebate and limit amounts, stock, brand and supplier fields, descriptive
 * text, integer flags, ten image slots and HTML content. The only logic is the constructor, which
 * sets each property to a default. Every string property starts as an empty string rather than
 * null. Most numbers start at zero, but a few flags and a conversion factor start at 1, and new
 * records keep those values unless the caller overwrites them.
 */
namespace WelleNex.Model
{
   public class GoodsModel
    {
        /// <summary>
        /// Identifiers are long while price book, rebate, corporation and the integer flags are
        /// int, so values copied in from other sources must fit those widths.
        /// </summary>
        public long FItemID { set; get; }
        public long FClassID { set; get; }
        public string FClassNumber { set; get; }
        public string FGoodsClassName { set; get; }
        public string FUnitName { set; get; }
        public int FPriceBookID { set; get; }
        public string FPriceBookName { set; get; }
        public decimal FPosPrice { set; get; }
        public string FNumber { set; get; }
        public decimal FPurPrice { set; get; }
        public int FGPM { set; get; }
        public string FCode { set; get; }
        public decimal FVipPrice { set; get; }
        public string FName { set; get; }
        public decimal FRmoPrice { set; get; }
        public string FSpec { set; get; }
        public decimal FSelPrice { set; get; }
        public long FSupplyItemID { set; get; }
        public string FSupplyName { set; get; }
        public decimal FMallPrice { set; get; }
        public decimal FMallPoint { set; get; }
        public int FPriceType { set; get; }
        public decimal FRebateAmt { set; get; }
        public int FRebateID { set; get; }
        public decimal FStockTotal { set; get; }
        public decimal FPoint { set; get; }
        public int FPointType { set; get; }
        public long FBrandItemID { set; get; }
        public string FBrandName { set; get; }
        /// <summary>
        /// Weight, bulk, quality and made date are kept as free text strings, not numbers or dates,
        /// so no parsing or range check happens here.
        /// </summary>
        public string FWeight { set; get; }
        public decimal FLowestDis { set; get; }
        public string FQuality { set; get; }
        public string FMadeDate { set; get; }
        public string FBulk { set; get; }
        /// <summary>
        /// FLife is a plain int, and its zero default is indistinguishable from an explicitly set
        /// zero.
        /// </summary>
        public int FLife { set; get; }
        public string FHome { set; get; }
        public string FAttribute { set; get; }
        public decimal FRebate1 { set; get; }
        public decimal FLowLimit { set; get; }
        public decimal FRebate2 { set; get; }
        public decimal FHightLimit { set; get; }
        public string FSpelling { set; get; }
        public int FPackFlag { set; get; }
        public string FQSNumber { set; get; }
        public int FDeleted { set; get; }
        public int FRequireFlag { set; get; }
        public int FMallFlag { set; get; }
        public decimal FMallConvert { set; get; }
        public string FMallUnit { set; get; }
        public int FHotSale { set; get; }
        public int FStockLimitFlag { set; get; }
        public long FGroupID { set; get; }
        public int FModifyFlag { set; get; }
        public int FDataType { set; get; }
        /// <summary>
        /// Ten fixed image slots rather than a collection; an unused slot holds an empty string
        /// after construction.
        /// </summary>
        public string ImagFile0 { set; get; }
        public string ImagFile1 { set; get; }
        public string ImagFile2 { set; get; }
        public string ImagFile3 { set; get; }
        public string ImagFile4 { set; get; }
        public string ImagFile5 { set; get; }
        public string ImagFile6 { set; get; }
        public string ImagFile7 { set; get; }
        public string ImagFile8 { set; get; }
        public string ImagFile9 { set; get; }
        public int ImportFlag { set; get; }
        public string contentHtml { set; get; }
        public int FWeighPlu { set; get; }
        public int FCorpID { set; get; }
        public long FUserID { set; get; }
        /// <summary>
        /// Assigns defaults explicitly even where they equal the language defaults, so string
        /// fields read as empty rather than null on a fresh instance.
        /// </summary>
        public GoodsModel()
        {
            FClassNumber = "";
            FGoodsClassName = "";
            FUnitName = "";
            FPriceBookID = 0;
            FPriceBookName = "";
            FPosPrice = 0;
            FNumber = "";
            FPurPrice = 0;
            // FGPM is one of the values that start at 1 rather than 0.
            FGPM = 1;
            FCode = "";
            FVipPrice = 0;
            FName = "";
            FRmoPrice = 0;
            FSpec = "";
            FSelPrice = 0;
            FSupplyItemID = 0;
            FSupplyName = "";
            FMallPrice = 0;
            FMallPoint = 0;
            FPriceType = 0;
            FRebateAmt = 0;
            FRebateID = 0;
            FStockTotal = 0;
            FPoint = 0;
            FPointType = 0;
            FBrandItemID = 0;
            FBrandName = "";
            FWeight = "";
            FLowestDis = 0;
            FQuality = "";
            FMadeDate = "";
            FBulk = "";
            FLife = 0;
            FHome = "";
            FAttribute = "";
            FRebate1 = 0;
            FLowLimit = 0;
            FRebate2 = 0;
            FHightLimit = 0;
            FSpelling = "";
            FPackFlag = 0;
            FQSNumber = "";
            // FDeleted, FRequireFlag, FMallFlag, FStockLimitFlag and FModifyFlag all default to 1,
            // so any code that treats 0 and 1 differently sees the 1 case for a new record.
            FDeleted = 1;
            FRequireFlag = 1;
            FMallFlag = 1;
            // The conversion factor defaults to 1 rather than 0, so a product or quotient that
            // uses it leaves the other operand unchanged until it is set.
            FMallConvert = 1;
            FMallUnit = "";
            FHotSale = 0;
            FStockLimitFlag = 1;
            FClassID = 0;
            FItemID = 0;
            FGroupID = 0;
            FModifyFlag = 1;
            FDataType = 0;
            // All ten image slots are cleared to empty strings, as are the HTML content and the
            // other text fields below.
            ImagFile0 = "";
            ImagFile1 = "";
            ImagFile2 = "";
            ImagFile3 = "";
            ImagFile4 = "";
            ImagFile5 = "";
            ImagFile6 = "";
            ImagFile7 = "";
            ImagFile8 = "";
            ImagFile9 = "";
            ImportFlag = 0;
            contentHtml = "";
            FWeighPlu = 0;
            FCorpID = 0;
            FUserID = 0;


        }

    }
}
