/*
 * Reads an entire file into a byte array and then deletes the file, so each uploaded file can be
 * consumed only once.
 */
using System;
using System.IO;

namespace DORDANOR.Selridex.Service.Utilities
{
    public class ConvertFileToBinary
    {
        public byte[] FileToByte(String fileLocation)
        {
            byte[] file = null;

            System.IO.FileInfo fInfo = new FileInfo(fileLocation);
            long numBytes = fInfo.Length;
            using (FileStream fStream = new System.IO.FileStream(fileLocation, FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader br = new BinaryReader(fStream))
                {
                    // The length is cast to int, so this only works for files under 2 GB.
                    file = br.ReadBytes((int)numBytes);
                }
            }

            // The delete comes after both using blocks so the read handle is already released.
            if (File.Exists(fileLocation))
                File.Delete(fileLocation);

            return file;
        }
    }
}
