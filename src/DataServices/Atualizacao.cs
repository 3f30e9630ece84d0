using System.Reflection;
using System.Diagnostics;
using MilaLia.Core;

namespace MilaLia.Avaliacoes.DataServices
{
    /// <summary>
    /// Classe responsável por atualizar a database (dependendo da versão)
    /// </summary>
    internal abstract class Atualizacao
    {
        #region Propriedades Obstractas
            // Obtem a versão associada a esta Class
        protected abstract int Version { get; }
        #endregion

        #region Vars

            // Regista alterações efectuadas à Base de Dados
        private VersionedHistoryRegistry versionSys;
            // Obtém a Versão da DLL efectuando a actualização da BD
        private string currentDLLVersion;

        #endregion

        #region Protected Methods
        /// <summary>
        /// Performs the schema change for this version; it runs only when Version is not yet
        /// recorded.
        /// </summary>
        protected abstract void ChildRun();

        #endregion

        #region Constructor

        /// <summary>
        /// Reads the file version of this assembly so that each recorded migration notes which
        /// build applied it.
        /// </summary>
        public Atualizacao()
        {
            versionSys = new VersionedHistoryRegistry(C.APP_NAME);

            // Obtém a Versão da DLL efectuando a actualização da BD
            Assembly currenctAssembly = Assembly.GetExecutingAssembly();
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(currenctAssembly.Location);
            currentDLLVersion = fvi.FileVersion;

        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs ChildRun at most once per Version. The version is recorded only after ChildRun
        /// returns, so a failing migration is retried on the next start.
        /// </summary>
        protected void MotherRun()
        {
            // se a versão já existe não é necessário efectuar o ChildRun
            if (versionSys.GetVersion(this.Version).Version == this.Version)
                return;
            else
            {
                // If ChildRun throws, CreateVersion is skipped and the exception reaches the
                // caller.
                ChildRun();
                // é neceáário criar sempre a nova versão (para poder controlar está situação de existencia ou nao em SQL)
                versionSys.CreateVersion(currentDLLVersion, this.Version, C.APP_NAME);                
            }
        }

        #endregion
    }
}
