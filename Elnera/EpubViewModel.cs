/*
 * Decrypts a stored e-book as soon as it is constructed. It reads the encrypted bytes for the
 * title through ISaveAndLoad, decrypts them with the vendor key and a fixed IV, saves the result,
 * and exposes the saved name as sURL. The static GalleryViewModel.isDecrypting flag is true while
 * this runs.
 */
using System;
using System.Runtime.InteropServices;
using Xamarin.Forms;
using Elnera.ViewModels;

namespace Elnera
{
    public class EpubViewModel : BaseViewModel
    {
        public bool ShowEpub { get; set; }

        public EpubViewModel(string title, string vendorKey)
        {
            GalleryViewModel.isDecrypting = true;

            Byte[] data = LoadEPubData(title);

            byte[] iv = Convert.FromBase64String("1qaz2wsx3edc4rfv");

            Byte[] decrypted = Crypto.DecryptFile(data, vendorKey, iv);

            if (decrypted != null)
            {
                //write decrypted data to storage
                title = title.Replace(' ', '_') + "_dec";
                DependencyService.Get<ISaveAndLoad>().SaveDecryptedFile(title, decrypted);
                sURL = title + ".zip";
            }

            GalleryViewModel.isDecrypting = false;
        }

        public Byte[] LoadEPubData(string title)
        {
            return DependencyService.Get<ISaveAndLoad>().GetEPUBFileByte(title);
        }

        public string sURL { get; set; }
    }
}
