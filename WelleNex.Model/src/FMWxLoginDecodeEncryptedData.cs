/*
 * Groups encryptedData, iv, signature and sessionAuthId; none of them is marked required, so none
 * is validated.
 */
using System.ComponentModel.DataAnnotations;

namespace WelleNex.Model
{
    public class FMWxLoginDecodeEncryptedData
    {
        public string encryptedData { get; set; }

        public string iv { get; set; }

        public string signature { get; set; }

        public string sessionAuthId { get; set; }
    }
}
