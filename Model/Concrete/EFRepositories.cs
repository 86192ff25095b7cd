/*
 * The repository interfaces are implemented on Entity Framework. The concrete classes are thin
 * wrappers that map each interface method onto the base's add, modify and delete. Each of these
 * calls SaveChanges at once, so every call is its own save. Queries are built on the context's
 * sets; those returning lists run in the database and are materialized with ToList before they are
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Linq;
using Model.Abstract;
using Model.Entities;

namespace Model.Concrete
{
    /// <summary>
    /// Base of the repositories over EFDbContext: each repository keeps its own context, so the
    /// entities it hands out stay tracked by it; an entity read elsewhere is attached before saving,
    /// or copied onto the one it tracks with the same key.
    /// </summary>
    public abstract class EFRepository
    {
        /// <summary>
        /// Each repository object has its own context. Two instances do not share tracked entities,
        /// so an entity read by one reaches another through the detached path in modify and delete.
        /// </summary>
        protected EFDbContext context = new EFDbContext();

        protected void add<T>(T entity) where T : class
        {
            this.context.Set<T>().Add(entity);
            // Saving right away fills in any key the database generates on the entity that was
            // passed.
            this.context.SaveChanges();
        }

        protected void modify<T>(T entity) where T : class
        {
            var entry = this.context.Entry(entity);
            // An entity this context already tracks needs nothing more here: its changes are
            // detected by SaveChanges.
            if (entry.State == EntityState.Detached)
            {
                // A copy of a row this context already tracks gives its values to the tracked entity.
                var objectContext = ((IObjectContextAdapter)this.context).ObjectContext;
                var set = objectContext.CreateObjectSet<T>().EntitySet;
                ObjectStateEntry tracked;
                // Entry does not attach the entity. The key is built from its key values and
                // looked up among the tracked entries. Marking the copy Modified while another
                // instance with that key is tracked would throw, hence this check.
                if (objectContext.ObjectStateManager.TryGetObjectStateEntry(objectContext.CreateEntityKey(set.EntityContainer.Name + "." + set.Name, entity), out tracked))
                {
                    // SetValues copies property values onto the tracked instance. The instance
                    // that was passed stays untracked.
                    this.context.Entry(tracked.Entity).CurrentValues.SetValues(entity);
                }
                else
                {
                    // Marking the entity Modified makes the update write every column, not only
                    // the changed ones.
                    entry.State = EntityState.Modified;
                }
            }
            this.context.SaveChanges();
        }

        protected bool delete<T>(T entity) where T : class
        {
            var entry = this.context.Entry(entity);
            if (entry.State == EntityState.Detached)
            {
                // Remove only works on a tracked entity, so a detached one is attached first.
                this.context.Set<T>().Attach(entity);
            }
            this.context.Set<T>().Remove(entity);
            // SaveChanges returns the number of rows written, so zero gives false.
            return this.context.SaveChanges() > 0;
        }
    }

    public class EFEmpresaCRRepository : EFRepository, IEmpresaCRRepository
    {
        /// <summary>
        /// The set is exposed as IEnumerable, so a caller's LINQ runs in memory after all rows are
        /// loaded, and each enumeration queries the database again.
        /// </summary>
        public IEnumerable<Empresa> Empresas { get { return this.context.Empresas; } }
        public void save(Empresa empresa) { add(empresa); }
        public void update(Empresa empresa) { modify(empresa); }
        public void remove(Empresa empresa) { delete(empresa); }

        public void refresh(Empresa empresa)
        {
            if (empresa != null)
            {
                // Reload overwrites the entity's values with the row's current values.
                this.context.Entry(empresa).Reload();
            }
        }
    }

    public class EFImagenRepository : EFRepository, IImagenRepository
    {
        /// <summary>
        /// There is no ordering, so with several rows any one may come back; an empty table gives
        /// null.
        /// </summary>
        public Imagen getSystemImage() { return this.context.Imagenes.FirstOrDefault(); }
        public void save(Imagen imagen) { add(imagen); }
        public void update(Imagen imagen) { modify(imagen); }
    }

    public class EFConfiguracionRepository : EFRepository, IConfiguracionRepository
    {
        /// <summary>
        /// Configuration is read as whatever first row the database returns.
        /// </summary>
        public Configuracion getConfiguracion() { return this.context.Configuraciones.FirstOrDefault(); }
        public void save(Configuracion configuracion) { add(configuracion); }
        public void update(Configuracion configuracion) { modify(configuracion); }
    }

    public class EFUserRepository : EFRepository, IUserRepository
    {
        public IEnumerable<User> Users { get { return this.context.Users; } }
        public void save(User user) { add(user); }
        public void update(User user) { modify(user); }
        public void remove(User user) { delete(user); }
    }

    public class EFLogRepository : EFRepository, ILogRepository
    {
        public IEnumerable<Log> Logs { get { return this.context.Logs; } }
        public void save(Log log) { add(log); }
    }

    public class EFRegistroHistorialRepository : EFRepository, IRegistroHistorialRepository
    {
        public bool exist(string txnId)
        {
            // Any becomes an EXISTS query, so no rows are loaded.
            return this.context.RegistrosHistorial.Any(r => r.TxnID == txnId);
        }

        /// <summary>
        /// emisor is the issuer's identification.
        /// </summary>
        public bool exist(string clave, string emisor)
        {
            return this.context.RegistrosHistorial.Any(r => r.Clave == clave && r.CedulaEmisor == emisor);
        }

        public void save(RegistroHistorial registro) { add(registro); }
        public void update(RegistroHistorial registro) { modify(registro); }
        public bool remove(RegistroHistorial registro) { return delete(registro); }

        public IEnumerable<RegistroHistorial> getAll()
        {
            return this.context.RegistrosHistorial.ToList();
        }

        public IEnumerable<RegistroHistorial> getBy(DateTime from, DateTime to)
        {
            // Both bounds are inclusive. A to value at midnight therefore excludes records created
            // later that same day, for example at 10:00.
            return this.context.RegistrosHistorial.Where(r => r.FechaCreacion >= from && r.FechaCreacion <= to).ToList();
        }

        /// <summary>
        /// Records whose Clave, consecutive, names or customer reference contain the text.
        /// </summary>
        public IEnumerable<RegistroHistorial> getBy(string text)
        {
            // Each Contains becomes a LIKE match. A null column never matches, so a record matches
            // through any of its non-null fields.
            return this.context.RegistrosHistorial.Where(r => r.Clave.Contains(text) || r.NumeroConsecutivo.Contains(text)
                || r.NombreEmpresaEmisor.Contains(text) || r.NombreEmpresaReceptor.Contains(text) || r.CustomerRef.Contains(text)).ToList();
        }

        public IEnumerable<RegistroHistorial> getByTipo(string tipoDocumento)
        {
            // The type must match exactly. Nothing here trims or ignores case.
            return this.context.RegistrosHistorial.Where(r => r.TipoDocumento == tipoDocumento).ToList();
        }
    }
}
