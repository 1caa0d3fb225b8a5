// Stand-in for System.Data.Linq.DuplicateKeyException (LINQ to SQL on the phone): an insert whose primary key is already used.

using System;

namespace System.Data.Linq
{
    /// <summary>Thrown by SubmitChanges when an inserted entity's primary key is already in the table.</summary>
    public class DuplicateKeyException : InvalidOperationException
    {
        /// <summary>Creates the exception for the given entity.</summary>
        public DuplicateKeyException(object duplicate)
            : base("Cannot add an entity with a key that is already in use.")
        {
            Object = duplicate;
        }

        /// <summary>The entity whose key is a duplicate.</summary>
        public object Object { get; private set; }
    }
}
