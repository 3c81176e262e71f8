/*
 * Request shapes for creating an order and a refund. An order groups an order number with a list
 * of sku and quantity pairs and a delivery address. The refund request reuses the same Address
 * type for its contact details and carries every field, quantities and type codes included, as a
 * string.
 */
using System.Collections.Generic;
using WelleNex.Model;

namespace WelleNex.Model
{
    //创建订单
    public class Spu
    {
        public int sku { set; get; }
        public int number { set; get; }
    }
    public class Address
    {public string consignee { set; get; }
        public string phone { set; get; }
        public string province { set; get; }
        public string city { set; get; }
        public string area { set; get; }
        public string street { set; get; }
        public string description { set; get; }
    }
    public class data
    {
        public string orderSn { set; get; }
        /// <summary>
        /// Each entry pairs an integer sku with an integer quantity.
        /// </summary>
        public List<Spu> spu { set; get; }
        public Address address { set; get; }
    }
    //创建退款订单
    public class refunddata
    {
        //订单编号  服务编号
        public string orderSn { set; get; }
        //sku编码
        public string sku { set; get; }
        /// <summary>
        /// Unlike Spu.number, the refund quantity is a string, so numeric checks are left to
        /// whoever fills or reads it.
        /// </summary>
        public string num { set; get; }
        //物流费用
        public string logisticFee { set; get; }
        //服务类型  1、仅退款   2、退货退款   3、换货
        public string serviceTypeCode { set; get; }
        //退单类型  1、全款退单   2、部分退单
        public string returnTypeCode { set; get; }
        //问题描述
        public string reasonsDescription { set; get; }
        //联系人信息
        public Address userInfo { set; get; }
    }
}
