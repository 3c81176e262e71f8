/*
 * Shape of a certificate record: effective and expiry times as strings, a serial number, and an
 * encrypted certificate whose algorithm, associated data and nonce travel with its ciphertext.
 */
namespace WelleNex.Model
{
    public class WeiXinPlatCertDto
    {
        public string effective_time { get; set; }

        public Encrypt_certificate encrypt_certificate { get; set; }

        public string expire_time { get; set; }

        public string serial_no { get; set; }
    }

    public class Encrypt_certificate
    {
        public string algorithm { get; set; }

        public string associated_data { get; set; }

        public string ciphertext { get; set; }

        public string nonce { get; set; }
    }
}
