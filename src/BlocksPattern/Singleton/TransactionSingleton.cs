/*
 * Holds one transaction per process in static state on the Database property, which must be set
 * before any transaction is started. Callers get it from Start or the lazily starting
 * CurrentTransaction, then end it with Commit or Abort, which dispose it and clear the slot for
 * the next one.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System;

namespace BlocksPattern.Singleton
{
    internal class TransactionSingleton
    {
        private static Transaction _currentTransaction;
        public static Database Database { get; set; }

        public static Transaction CurrentTransaction
        {
            get
            {
                // Reading this property starts a transaction if none exists. A later call to Start
                // then throws.
                if (_currentTransaction == null)
                {
                    _currentTransaction = Database.TransactionManager.StartTransaction();
                }
                return _currentTransaction;
            }
        }

        public static Transaction Start()
        {
            if (_currentTransaction != null)
            {
                throw new InvalidOperationException("A transaction is already in progress.");
            }

            _currentTransaction = Database.TransactionManager.StartTransaction();
            return _currentTransaction;
        }

        /// <summary>
        /// Does nothing when no transaction is open, so calling it twice is harmless. Abort behaves
        /// the same way.
        /// </summary>
        public static void Commit()
        {
            if (_currentTransaction != null)
            {
                _currentTransaction.Commit();
                _currentTransaction.Dispose();
                _currentTransaction = null;
            }
        }

        public static void Abort()
        {
            if (_currentTransaction != null)
            {
                _currentTransaction.Abort();
                _currentTransaction.Dispose();
                _currentTransaction = null;
            }
        }
    }
}
