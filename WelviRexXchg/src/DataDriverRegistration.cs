/*
 * Self-registration request with the driver's personal and passport data, license, car details and
 * contact phones. It also carries the credentials as a hash plus seed and the photos as
 * Base64-encoded JPEG strings. Tag is stamped with Tags.DriverRegistration when serialization
 * starts.
 */
namespace WelviRex.Xchg
{
    using System;
    using System.Runtime.Serialization;
    using App.Enums;

    public class DataDriverRegistration : DataTag
    {
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.DriverRegistration.ToString();

            // The serializer sees null here, so a plaintext password is never written. This also
            // wipes Password on the caller's own object, so any use of it must come before
            // serializing.
            Password = null;
        }

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            // Cleared again after reading, so a Password present in incoming JSON is dropped and
            // only PasswordHash and PasswordSeed remain.
            Password = null;
        }

        #endregion

        public string AddPhone1;

        public string AddPhone2;

        public DateTime? Birthdate;

        public int CarColor;

        public int CarMaker;

        public int CarModel;

        public string CarNote;

        public string CarNumber;

        /// <summary>
        /// Base64 text of a JPEG; Base64 grows data by about a third, so a 300 KB photo becomes
        /// roughly 400 KB in the message.
        /// </summary>
        public string CarPhotoCabinJpegBase64;

        public string CarPhotoFrontJpegBase64;

        public string CarPhotoSideJpegBase64;

        public int CarYear;

        public string ContactPhone;

        public string DrvCategory;

        public string DrvLicense;

        public string DrvLicPhotoBackJpegBase64;

        public string DrvLicPhotoFrontJpegBase64;

        public string DrvNote;

        public string DrvPhotoJpegBase64;

        public string FirstName;

        public Gender Gender;

        public string HomePhone;

        public string LastName;

        public string Login;

        public string MiddleName;

        public string Password;

        public string PasswordHash;

        public string PasswordSeed;

        public string ProviderId;

        public string PspAddr;

        public DateTime? PspDate;

        public string PspSN;

        public string PspVendor;

        public string RealAddr;

        public string RegCert;

        public string RegCertPhotoBackJpegBase64;

        public string RegCertPhotoFrontJpegBase64;

        public string Registrar;

        public int WorkingPeriod;

        public string WorkPhone;
    }
}
