/*
 * Same shape as BillOrderModel: a 64-bit KInterID and an FBillNo string.
 */
using System;

namespace WelleNex.Model
{
    public class PosClassModel
    {
        public Int64 KInterID { get; set; }

        public string FBillNo { get; set; }

    }
}
