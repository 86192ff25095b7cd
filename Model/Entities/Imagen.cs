using System;
using System.IO;

namespace Model.Entities
{
    public class Imagen
    {
        public Imagen()
        {
        }

        /// <summary>
        /// Reads the image file; a file that cannot be read leaves Source null.
        /// </summary>
        public Imagen(string path)
        {
            try
            {
                Source = File.ReadAllBytes(path);
            }
            catch (IOException e)
            {
                Console.WriteLine(e.Message);
            }
        }

        public int ImagenId { get; set; }
        public byte[] Source { get; set; }
    }
}
