using System;
using System.Configuration;

using MilaLia.Core;
using MilaLia.Core.Shared;

using ServiceStack.OrmLite;

namespace MilaLia.Avaliacoes.DataServices
{
    internal class Factory
    {
        #region Var
        /// <summary>
        /// Static flags, so the data store is built once per AppDomain.
        /// </summary>
        private static bool dataStoreBuilt = false;
        private static object semaphore = new object();
        #endregion
        #region Properties
        public static OrmLiteConnectionFactory Conn
        {
            get;
            private set;
        }
        #endregion

        #region Public Methods

        public static void BuildDataStore()
        {
            // caso a semaforo e a base de dados já esteja criada não executa o metodo novamente
            if (Factory.dataStoreBuilt) return;
            // Double-checked lock: the first check avoids locking once the store is built, and the
            // second stops a thread that was waiting from building it again.
            lock (semaphore)
            {
                // caso a semaforo e a base de dados já esteja criada não executa o metodo novamente
                if (Factory.dataStoreBuilt) return;
                
	            // caso seja utilizada uma set String Connection no WEB.CONFIG, substitui a Connection por defeito do Sistema
                ConnectionStringSettings connectionStrings = ConfigurationManager.ConnectionStrings["I9CnnStr"];

				string connString = connectionStrings == null ? Core.SQL.GetConnectionString(BdItem.InovarGDL) : connectionStrings.ConnectionString;
				// Conn has to be set before the updater runs, because the migrations open their
				// connections through Factory.Conn.
				Conn = new OrmLiteConnectionFactory(connString, SqlServerDialect.Provider);
	            

                // construção da base de dados
                var bdUpdater = new BDUpdater();
                // A failed migration raises its Erro and leaves dataStoreBuilt false, so the next
                // call runs the migrations again.
                if (!bdUpdater.Run())
                    throw new InvalidOperationException(bdUpdater.Erro);

	            dataStoreBuilt = true;
            }
        }
        #endregion
    }
}
