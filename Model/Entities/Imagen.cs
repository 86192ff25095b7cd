using System.IO;

namespace Model.Entities
{
    public class Imagen
    {
        public Imagen()
        {
        }

        /// <summary>
        /// Reads the image file; a missing file leaves Source null.
        /// </summary>
        public Imagen(string path)
        {
            if (File.Exists(path))
                Source = File.ReadAllBytes(path);
        }

        public int ImagenId { get; set; }
        public byte[] Source { get; set; }
    }
}
