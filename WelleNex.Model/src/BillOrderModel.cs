/*
 * Pairs a 64-bit KInterID with an FBillNo string, nothing else.
 */
using System;
namespace WelleNex.Model
{
    public class BillOrderModel
    {
        public Int64 KInterID { get; set; }

        public string FBillNo { get; set; }

    }
}
