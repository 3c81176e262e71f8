/*
 * Checks the EvnoRa banner and goods routes against rows that the static constructor seeds for
 * corp 0. Banners are fetched by type, and each carries a link id. That id is then passed to the
 * goods route as a single item or as a class, with an optional name filter.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static WelleNex.Tests.Api;

namespace WelleNex.Tests
{
    /// <summary>EvnoRa: the fixed tenant's banners and the goods behind them.</summary>
    public class AdvertTests
    {
        /// <summary>
        /// Runs once before the first test and writes fixed 9xx ids, so both tests read the same
        /// host, banners and goods. Advert 903 is unsent and 904 is of another type.
        /// </summary>
        static AdvertTests()
        {
            // The controller's tenant token is a placeholder that reads as corp 0.
            Sql(@"insert into t_BaseHost(FHostID,FHostUrl) values (9,'http://img.example');
                insert into t_Corpration(FItemID,FHostID,FName) values (0,9,N'平台');
                insert into t_Advertise(FItemID,FCorpID,FDataType,FName,FImgUrl,FUrlType,FGoodsID,FGoodsClsID,FOrder,FSendFlag) values
                    (901,0,1,N'新品','/ad/1.png',0,9101,0,2,1),(902,0,1,N'饮料节','/ad/2.png',1,0,9201,1,1),(903,0,1,N'下架','/ad/3.png',0,9101,0,3,0),(904,0,2,N'首页','/ad/4.png',0,9101,0,1,1);
                insert into t_Goods(FItemID,FCorpID,FClassID,FName,FPosPrice,FDeleted) values (9101,0,9201,N'冰红茶',3.5,1),(9102,0,9201,N'绿茶',3,1),(9103,0,9202,N'面包',6,1);
                insert into t_GoodsDetail(FItemID,FGoodImg,FProImage) values (9101,'/g/9101.png','/g/a.png$/qr/9101.png'),(9102,'/g/9102.png',''),(9103,'/g/9103.png','')");
        }

        [Fact]
        public void BannersOfATypeComeInTheirOrder()
        {
            var ads = (JArray)Call("EvnoRa/GetAdvertiseList", null, Form("type", "1"))["Data"];
            // Only the two sent type-1 banners come back, in ascending FOrder: 902 (order 1) comes
            // before 901 (order 2).
            Assert.Equal(new long[] { 902, 901 }, ads.Select(a => (long)a["FItemID"]));
            Assert.Equal("http://img.example/ad/2.png", (string)ads[0]["FImgUrl"]);
            // FUrlID holds the class id for 902, a class-linked banner, and the goods id for 901,
            // an item-linked banner.
            Assert.Equal(9201L, (long)ads[0]["FUrlID"]);
            Assert.Equal(9101L, (long)ads[1]["FUrlID"]);
        }

        [Fact]
        public void ABannerLeadsToItsGoodsItemClassOrNameSearch()
        {
            var item = (JArray)Call("EvnoRa/GetGoodsList", null, Form("FUrlType", "0", "FUrlID", "9101"))["Data"];
            Assert.Equal("冰红茶", (string)item.Single()["FName"]);
            Assert.Equal(3.5, (double)item[0]["FPrice"]);
            Assert.Equal("http://img.example/g/9101.png", (string)item[0]["FGoodImg"]);
            // The QR code is the part of FProImage after the dollar sign, prefixed with host 9's
            // URL in the same way as the image.
            Assert.Equal("http://img.example/qr/9101.png", (string)item[0]["FQrCode"]);

            var cls = (JArray)Call("EvnoRa/GetGoodsList", null, Form("FUrlType", "1", "FUrlID", "9201"))["Data"];
            Assert.Equal(new long[] { 9101, 9102 }, cls.Select(g => (long)g["FItemID"]).OrderBy(x => x));
            Assert.Equal("", (string)cls.Single(g => (long)g["FItemID"] == 9102)["FQrCode"]);

            // Given a name, the search finds 9103, which belongs to class 9202, so the class id
            // does not narrow a name search.
            var found = (JArray)Call("EvnoRa/GetGoodsList", null, Form("FUrlType", "1", "FUrlID", "9201", "FName", "面"))["Data"];
            Assert.Equal(9103L, (long)found.Single()["FItemID"]);
        }
    }
}
