/*
 * Reads, stores and updates the single system image.
 */
using Model.Entities;

namespace Model.Abstract
{
    public interface IImagenRepository
    {
        Imagen getSystemImage();
        void save(Imagen imagen);
        void update(Imagen imagen);
    }
}
