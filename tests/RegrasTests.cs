/*
 * Tests the migration runner and the column helpers against shared databases. Every test first
 * calls Bd.Api(), then changes the Avaliacao table and this app's VersionedHistory rows directly
 * through Bd.Exec. The tests then check how BDUpdater, the version registry and the API react to
 * those changes.
 */
using MilaLia.Avaliacoes.DataServices;
using MilaLia.Avaliacoes.DataServices.Migracao;
using MilaLia.Core;
using ServiceStack.OrmLite;
using Xunit;

namespace MilaLia.Avaliacoes.Tests
{
    /// <summary>The rules that the API rests on: the migrations and the column helpers.</summary>
    public class RegrasTests
    {
        [Fact]
        public void BDUpdater_SkipsRecordedVersions_StopsAtTheFirstFailure_AndRecordsOnlySuccess()
        {
            Bd.Api();
            // The registry is keyed by C.APP_NAME, the same AppName whose history rows the tests
            // delete, so GetVersion reflects those deletions.
            var registo = new VersionedHistoryRegistry(C.APP_NAME);
            var updater = new BDUpdater();

            // Both versions are recorded: neither runs again, so the dropped table stays missing.
            Bd.Exec(Bd.Dados(), "drop table dbo.Avaliacao");
            // Run reports success even when it runs no version at all.
            Assert.True(updater.Run());
            using (var db = Bd.Dados()) Assert.False(db.TableExists("Avaliacao"));

            // A view in the table's place makes version 1 fail; version 2, which would pass on it, is not tried.
            Bd.Exec(Bd.Registo(), "delete from dbo.VersionedHistory where AppName = @p0", C.APP_NAME);
            Bd.Exec(Bd.Dados(), "create view dbo.Avaliacao as select 0 as NotaId, '' as Ano, '' as Turma, '' as Momento, '' as Actividade, '' as Escola, 0 as AplicacaoOrigem, '' as NotaFantasia, '' as Matricula");
            Assert.False(updater.Run());
            Assert.StartsWith("23/09/2014 16:00:31 - ", updater.Erro);
            // After the failure, neither version is recorded, so GetVersion yields 0 for both.
            Assert.Equal((0, 0), (registo.GetVersion(1).Version, registo.GetVersion(2).Version));

            // Once the fault is gone, both run in CreatedOn order and are recorded.
            Bd.Exec(Bd.Dados(), "drop view dbo.Avaliacao");
            Assert.True(updater.Run());
            // A successful run leaves Erro empty, even after an earlier failed run on the same
            // updater.
            Assert.Equal("", updater.Erro);
            Assert.Equal((1, 2), (registo.GetVersion(1).Version, registo.GetVersion(2).Version));
            using (var db = Bd.Dados()) Assert.True(db.TableHasColumn("Avaliacao", "Matricula"));
        }

        [Fact]
        public void Actualizacao_2_UpgradesADatabaseMadeByVersion1Alone_KeepingItsGrades()
        {
            var api = Bd.Api();
            Bd.Exec(Bd.Dados(), "drop table dbo.Avaliacao");
            Bd.Exec(Bd.Registo(), "delete from dbo.VersionedHistory where AppName = @p0", C.APP_NAME);
            new Actualizacao_1().Run();
            // The row fills only the Aluno, Disciplina, Modulo and Nota columns that version 1
            // creates.
            Bd.Exec(Bd.Dados(), "insert into dbo.Avaliacao (Aluno, Disciplina, Modulo, Nota) values (@p0, @p1, @p2, @p3)", "antigo", "disc-v1", "mod-v1", "10");
            // Before the upgrade, the API's write is expected to fail against the version-1 table.
            Assert.False(api.GravarAvaliacao(new DTO.Avaliacao { Aluno = "novo" }));

            Assert.True(new BDUpdater().Run());
            // The grade inserted before the upgrade must still read back unchanged afterwards.
            Assert.Equal("10", api.ListarAvaliacaoDoAluno("antigo", "disc-v1", "mod-v1").Nota);
            Assert.True(api.GravarAvaliacao(new DTO.Avaliacao { Aluno = "novo" }));
        }

        [Fact]
        public void AddColumnIfNotExists_AddsAMissingColumnOnce()
        {
            Bd.Api();
            using (var db = Bd.Dados())
            {
                // The column is dropped first so the test starts without it, whatever earlier
                // tests left behind.
                db.DropColumnIfExists<DataServices.DAL.Avaliacao>("Matricula");
                Assert.False(db.TableHasColumn("Avaliacao", "Matricula"));
                Assert.True(db.AddColumnIfNotExists<DataServices.DAL.Avaliacao>(x => x.Matricula));
                // A second call returns false because the column now exists, and nothing is added
                // twice.
                Assert.False(db.AddColumnIfNotExists<DataServices.DAL.Avaliacao>(x => x.Matricula));
                Assert.True(db.TableHasColumn("Avaliacao", "Matricula"));
            }
        }
    }
}
