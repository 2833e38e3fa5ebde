/*
 * Keeps one shared transaction on the static Database for the whole process. Either
 * CurrentTransaction starts it lazily on first read, or Start begins it explicitly. Commit or
 * Abort then ends it, disposes it and clears it. Database must be set before a transaction is
 * started.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;

namespace BlocksPatternCore.Singleton
{
    internal class TransactionSingleton
    {
        #region Properties
        public static Database Database { get; set; }

        private static Transaction _currentTransaction;
        /// <summary>
        /// Reading this opens a transaction if none exists, so a later call to Start throws until
        /// Commit or Abort runs.
        /// </summary>
        public static Transaction CurrentTransaction
        {
            get
            {
                if (_currentTransaction == null)
                {
                    _currentTransaction = Database.TransactionManager.StartTransaction();

                }
                return _currentTransaction;
            }
        }
        #endregion

        #region Methods
        public static Transaction Start()
        {
            if (_currentTransaction != null)
            {
                throw new InvalidOperationException("A transaction is already in progress.");
            }
            _currentTransaction = Database.TransactionManager.StartTransaction();
            return _currentTransaction;
        }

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
        #endregion
    }
}
