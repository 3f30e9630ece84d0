using System;

namespace MilaLia.Avaliacoes.DataServices
{
    /// <summary>
    /// Uma atualização da base de dados; BDUpdater corre todas por ordem de CreatedOn.
    /// </summary>
    internal interface IUpdateBD
    {
        // Data que fixa o lugar da atualização na ordem de execução
        DateTime CreatedOn { get; }

        // Executa a atualização
        void Run();
    }
}
