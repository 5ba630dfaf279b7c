// Stand-in for the WCF RIA Services client classes (System.ServiceModel.DomainServices.Client):
// a DomainContext whose query methods return an EntityQuery<T> over the entities they yield.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("RiaServices")]
[assembly: InternalsVisibleTo("RiaServicesPreview")]

namespace System.ServiceModel.DomainServices.Client
{
    /// <summary>Base of a host's entities; it has no public property of its own.</summary>
    public abstract class Entity
    {
    }

    /// <summary>Base of a host's context; its query methods (for example GetCustomersQuery) return EntityQuery&lt;T&gt;.</summary>
    public abstract class DomainContext
    {
        /// <summary>Runs the query method named queryName (or queryName + "Query") and gives its entities.</summary>
        internal IEnumerable<Entity> Query(string queryName)
        {
            MethodInfo method = GetType().GetMethod(queryName, Type.EmptyTypes) ?? GetType().GetMethod(queryName + "Query", Type.EmptyTypes);
            if (method == null)
            {
                throw new InvalidOperationException(string.Format("The DomainContext has no query method '{0}'.", queryName));
            }
            return ((EntityQuery)method.Invoke(this, null)).Execute();
        }
    }

    public abstract class EntityQuery
    {
        internal abstract IEnumerable<Entity> Execute();
    }

    public sealed class EntityQuery<TEntity> : EntityQuery where TEntity : Entity
    {
        private readonly IEnumerable<TEntity> source;

        /// <summary>A query whose load yields the entities of the source, read anew at each load.</summary>
        public EntityQuery(IEnumerable<TEntity> source)
        {
            this.source = source;
        }

        internal override IEnumerable<Entity> Execute()
        {
            return source.Cast<Entity>().ToList();
        }
    }
}
