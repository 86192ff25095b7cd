using System;
using System.Collections.Generic;
using Model.Abstract;
using Model.Entities;

namespace Model.Concrete
{
    public class EFEmpresaCRRepository : IEmpresaCRRepository
    {
        public IEnumerable<Empresa> Empresas { get { throw new NotImplementedException(); } }
        public void save(Empresa empresa) { throw new NotImplementedException(); }
        public void update(Empresa empresa) { throw new NotImplementedException(); }
        public void remove(Empresa empresa) { throw new NotImplementedException(); }
        public void refresh(Empresa empresa) { throw new NotImplementedException(); }
    }

    public class EFImagenRepository : IImagenRepository
    {
        public Imagen getSystemImage() { throw new NotImplementedException(); }
        public void save(Imagen imagen) { throw new NotImplementedException(); }
        public void update(Imagen imagen) { throw new NotImplementedException(); }
    }

    public class EFConfiguracionRepository : IConfiguracionRepository
    {
        public Configuracion getConfiguracion() { throw new NotImplementedException(); }
        public void save(Configuracion configuracion) { throw new NotImplementedException(); }
        public void update(Configuracion configuracion) { throw new NotImplementedException(); }
    }

    public class EFUserRepository : IUserRepository
    {
        public IEnumerable<User> Users { get { throw new NotImplementedException(); } }
        public void save(User user) { throw new NotImplementedException(); }
        public void update(User user) { throw new NotImplementedException(); }
        public void remove(User user) { throw new NotImplementedException(); }
    }

    public class EFLogRepository : ILogRepository
    {
        public IEnumerable<Log> Logs { get { throw new NotImplementedException(); } }
        public void save(Log log) { throw new NotImplementedException(); }
    }

    public class EFRegistroHistorialRepository : IRegistroHistorialRepository
    {
        public bool exist(string txnId) { throw new NotImplementedException(); }
        public bool exist(string clave, string emisor) { throw new NotImplementedException(); }
        public void update(RegistroHistorial registro) { throw new NotImplementedException(); }
        public bool remove(RegistroHistorial registro) { throw new NotImplementedException(); }
        public IEnumerable<RegistroHistorial> getAll() { throw new NotImplementedException(); }
        public IEnumerable<RegistroHistorial> getBy(DateTime from, DateTime to) { throw new NotImplementedException(); }
        public IEnumerable<RegistroHistorial> getBy(string text) { throw new NotImplementedException(); }
        public IEnumerable<RegistroHistorial> getByTipo(string tipoDocumento) { throw new NotImplementedException(); }
    }
}
