/*
 * Two static helpers that catch failures and write them to Trace instead of throwing: one parses a
 * date string, the other copies the images behind an image-list handle into a caller's list.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    public class SSCMVSIPUtils
    {
        public static DateTime ConvertToDateTime(String dateTimeValue)
        {
            // Returned as is when the string is not in a recognizable date format.
            DateTime returnTime = DateTime.MinValue;

            try
            {
                returnTime = Convert.ToDateTime(dateTimeValue);
            }
            catch (System.FormatException ex)
            {
                Trace.WriteLine(ex.ToString());
            }

            return returnTime;
        }

        public static void GetImageListFromHandle(System.Object imageListHandle, ImageList imageList)
        {
            try
            {
                System.Windows.Forms.ImageList tempImageList = Microsoft.VisualStudio.Shell.PackageUtilities.GetImageList(imageListHandle);

                foreach (System.Drawing.Image image in tempImageList.Images)
                {
                    imageList.Images.Add(image);
                }
                // The images now live in the caller's list, so the temporary list is released
                // here.
                tempImageList.Dispose();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }
    }
}
