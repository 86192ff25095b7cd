using System;
using Model.Concrete;
using Model.Entities;
using Model.Abstract;
using System.IO;

namespace ViewDesktop.Controller
{
    /*
     * Controlador para el manejo de la opción de imagen
     */
     public class ControllerImagen
    {

        private IImagenRepository imagenRepository;
        private string imageDefault = @"resources\logo.png";

        /**
         * Constructor del controlador
         */
        public ControllerImagen(IImagenRepository imagenRepository)
        {
            this.imagenRepository = imagenRepository;

            // The stored system image is loaded once at construction. Later changes go through
            // this same instance.
            this.Imagen = this.imagenRepository.getSystemImage();
            if(Imagen == null)
            {
                // When no image is stored, the bundled logo becomes the system image and is saved.
                createImagen();
            }

        }


        /**
         * Crea la imagen por defecto sino existe
         */
        private void createImagen()
        {
            //Mandar a repositorio
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // If the default file cannot be read, Source is null and an image without data is
            // saved.
            Imagen = new Imagen();
            Imagen.Source = getByteDataImage(baseDirectory + imageDefault);
            imagenRepository.save(Imagen);
        }

        /**
         * Cambia de imagen
         */
        public void changeImage(string pathNewImage)
        {
            // The previous bytes are kept so that the in-memory image can be restored if the
            // update fails.
            var oldImage = Imagen.Source;
            // An unreadable file throws here, before anything is changed.
            Imagen.Source = File.ReadAllBytes(pathNewImage);
            try
            {
                imagenRepository.update(Imagen);
            }
            catch(Exception e)
            {
                Imagen.Source = oldImage;
                // Rethrowing with "throw e" resets the exception's stack trace to this line.
                throw e;
            }

        }


        /**
         * Retorna los bytes de una imagen
         */
        private byte[] getByteDataImage(string path)
        {
            byte[] result = null;
            try
            {
                // Any read error is logged and turned into null, so callers must handle a null
                // result.
                result = File.ReadAllBytes(path);
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return result;
        }

        //Atributos
        public Imagen Imagen { get; set; }
                 
    }
}
