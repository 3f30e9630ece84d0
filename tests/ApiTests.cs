/*
 * xUnit tests that use the library only through new API(user), then read the stored rows directly
 * to check what each call wrote. Bd opens connections both to the library's data database, through
 * Factory.Conn, and to the system database that holds the version registry. It also runs raw SQL
 * with @p0-style parameters. Nova builds each grade from a case word, so aluno, disciplina and
 * module differ between tests and one test does not see another's rows in the shared database.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using MilaLia.Avaliacoes;
using MilaLia.Avaliacoes.DataServices;
using MilaLia.Core;
using ServiceStack.OrmLite;
using Xunit;

// The tests share one database, and some of them rebuild its table.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MilaLia.Avaliacoes.Tests
{
    /// <summary>Each use of the library, through new API(user) as a caller makes it.</summary>
    public class ApiTests
    {
        /// <summary>
        /// The date carries a time of day, so the between-dates test can place grades exactly at
        /// its ends and one second past them.
        /// </summary>
        static readonly DateTime Dia = new DateTime(2015, 6, 10, 9, 30, 0);

        [Fact]
        public void DataStore_IsBuiltOnFirstUse_InTheHostsDatabase()
        {
            // Creating an API is the first use that the test name refers to.
            Bd.Api();
            using (var testes = new OrmLiteConnectionFactory("Initial Catalog=Testes", SqlServerDialect.Provider).OpenDbConnection())
            using (var sistema = Bd.Registo())
            {
                // The table must be in the Testes database, which this test opens by its catalog
                // name, and not in the system database.
                Assert.False(sistema.TableExists("Avaliacao"));
                // Every property of DAL.Avaliacao must exist as a column, which covers the columns
                // added by version 2.
                foreach (var p in typeof(DataServices.DAL.Avaliacao).GetProperties())
                    Assert.True(testes.TableHasColumn("Avaliacao", p.Name), p.Name);
            }
            var registo = new VersionedHistoryRegistry(C.APP_NAME);
            // Both schema versions are expected in the registry under the same DllVersion string.
            Assert.Equal("2015.9.0.8951", registo.GetVersion(1).DllVersion);
            Assert.Equal("2015.9.0.8951", registo.GetVersion(2).DllVersion);

            // In a new process whose first migration fails, new API raises Erro, and the next one builds the store.
            typeof(Factory).GetField("dataStoreBuilt", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            Bd.Exec(Bd.Dados(), "drop table dbo.Avaliacao");
            Bd.Exec(Bd.Registo(), "delete from dbo.VersionedHistory where AppName = @p0", C.APP_NAME);
            // With the table and its registry rows gone, a view takes the table's name, so the
            // next construction is expected to fail.
            Bd.Exec(Bd.Dados(), "create view dbo.Avaliacao as select 0 as Id");
            // The error message is expected to begin with a timestamp in dd/MM/yyyy HH:mm:ss form
            // followed by " - ".
            Assert.StartsWith("23/09/2014 16:00:31 - ", Assert.Throws<InvalidOperationException>(() => Bd.Api()).Message);
            Bd.Exec(Bd.Dados(), "drop view dbo.Avaliacao");
            // With the view dropped, this construction must still migrate after the earlier
            // failure, and both versions are recorded again.
            Bd.Api();
            Assert.Equal((1, 2), (registo.GetVersion(1).Version, registo.GetVersion(2).Version));
        }

        [Fact]
        public void GravarAvaliacao_InsertsANewGrade_AndUpdatesAKnownOneKeepingItsCreation()
        {
            // A new DTO has Id 0, so the save inserts and is expected to write the new key back
            // into dto.Id.
            var dto = Nova("gravar", Dia);
            Assert.True(Bd.Api("prof.a").GravarAvaliacao(dto));
            Assert.NotEqual(0, dto.Id);
            var criada = Bd.Linha(dto.Id);
            Assert.Equal(("prof.a", "prof.a"), (criada.CreatedBy, criada.ModifiedBy));

            dto.Nota = "18";
            // A known Id saved by another user updates the row. CreatedBy and CreatedOn must stay,
            // while ModifiedBy and Nota change.
            Assert.True(Bd.Api("prof.b").GravarAvaliacao(dto));
            var alterada = Bd.Linha(dto.Id);
            Assert.Equal(("prof.a", criada.CreatedOn, "prof.b", "18"), (alterada.CreatedBy, alterada.CreatedOn, alterada.ModifiedBy, alterada.Nota));

            var semLinha = Nova("gravar", Dia);
            // An Id with no row is saved as a new row, and the DTO gets the next key. For example,
            // if dto.Id was 5, semLinha.Id becomes 6, not 99999. This holds only because no other
            // insert runs in between.
            semLinha.Id = 99999;
            Assert.True(Bd.Api().GravarAvaliacao(semLinha));
            Assert.Equal(dto.Id + 1, semLinha.Id);
        }

        [Fact]
        public void GravarAvaliacao_ReturnsFalse_WhenTheDatabaseFails()
        {
            var api = Bd.Api();
            // Renaming the table makes every statement on it fail. The rename back in finally
            // keeps later tests working even if the assertion throws.
            Bd.Exec(Bd.Dados(), "alter table dbo.Avaliacao rename to Fora");
            try
            {
                Assert.False(api.GravarAvaliacao(Nova("falha", Dia)));
            }
            finally
            {
                Bd.Exec(Bd.Dados(), "alter table dbo.Fora rename to Avaliacao");
            }
        }

        [Fact]
        public void ListarIDDaAvaliacao_FindsTheGradeByModuleOrByYear()
        {
            var api = Bd.Api();
            var dto = Nova("id", Dia);
            api.GravarAvaliacao(dto);
            Assert.Equal(dto.Id, api.ListarIDDaAvaliacao("aluno-id", "disc-id", "mod-id"));
            Assert.Equal(dto.Id, api.ListarIDDaAvaliacao("aluno-id", "disc-id", 2015));
            // Another module, or the year 2016, must give 0 rather than throw.
            Assert.Equal(0, api.ListarIDDaAvaliacao("aluno-id", "disc-id", "outro"));
            Assert.Equal(0, api.ListarIDDaAvaliacao("aluno-id", "disc-id", 2016));
        }

        [Fact]
        public void ListarAvaliacoesDoAlunoEntre_KeepsBothEnds_AndLeavesOutDeletedGrades()
        {
            var api = Bd.Api();
            var inicio = Nova("entre", Dia);
            // termo sits exactly at the upper end and depois one second after it, so the range
            // keeps both ends only to the second.
            var termo = Nova("entre", Dia.AddDays(5));
            var depois = Nova("entre", Dia.AddDays(5).AddSeconds(1));
            var apagada = Nova("entre", Dia.AddDays(1));
            foreach (var dto in new[] { inicio, termo, depois, apagada }) api.GravarAvaliacao(dto);
            api.ApagaAvaliacao(apagada.Id);

            // Strict equivalence means the result holds exactly these two grades, so depois and
            // the deleted grade must both be left out.
            Assert.Equivalent(new[] { inicio, termo }, api.ListarAvaliacoesDoAlunoEntre("aluno-entre", Dia, Dia.AddDays(5)), strict: true);
            Assert.Empty(api.ListarAvaliacoesDoAlunoEntre(null, DateTime.MinValue, DateTime.MaxValue));
        }

        [Fact]
        public void ListarAvaliacaoDoAluno_GivesTheGrade_OrAnEmptyOneForTheAskedKeys()
        {
            var api = Bd.Api();
            var dto = Nova("aluno", Dia);
            api.GravarAvaliacao(dto);
            Assert.Equivalent(dto, api.ListarAvaliacaoDoAluno("aluno-aluno", "disc-aluno", "mod-aluno"), strict: true);

            // When nothing matches, the result still carries the keys that were asked for, with Id
            // 0 and a null Nota.
            var nenhuma = api.ListarAvaliacaoDoAluno("aluno-aluno", "disc-aluno", "outro");
            Assert.Equal((0, "aluno-aluno", "disc-aluno", "outro", null), (nenhuma.Id, nenhuma.Aluno, nenhuma.Disciplina, nenhuma.Modulo, nenhuma.Nota));
        }

        [Fact]
        public void ApagaAvaliacao_SoftDeletes_AndIgnoresAnUnknownId()
        {
            var api = Bd.Api("prof.apaga");
            var dto = Nova("apaga", Dia);
            api.GravarAvaliacao(dto);
            api.ApagaAvaliacao(dto.Id);
            // 99999 has no row, and the call must not throw.
            api.ApagaAvaliacao(99999);

            var linha = Bd.Linha(dto.Id);
            Assert.Equal(("prof.apaga", "prof.apaga"), (linha.DeletedBy, linha.ModifiedBy));
            Assert.NotNull(linha.DeletedOn);
            Assert.Empty(api.ListarIDsAvaliacaoADisciplinaEModulo("disc-apaga", "mod-apaga"));
        }

        [Fact]
        public void RecuperaAvaliacao_RestoresADeletedGrade()
        {
            var api = Bd.Api("prof.recupera");
            var dto = Nova("recupera", Dia);
            api.GravarAvaliacao(dto);
            api.ApagaAvaliacao(dto.Id);
            api.RecuperaAvaliacao(dto.Id);

            var linha = Bd.Linha(dto.Id);
            // Recovery clears both delete fields and records the recovering user as the modifier.
            Assert.Equal((null, null, "prof.recupera"), (linha.DeletedBy, linha.DeletedOn, linha.ModifiedBy));
            Assert.Equal(new[] { dto.Id }, api.ListarIDsAvaliacaoADisciplinaEModulo("disc-recupera", "mod-recupera"));
        }

        [Fact]
        public void ListarSeExisteNotasAoModulo_CountsOnlyNonBlankGradesNotDeleted()
        {
            var api = Bd.Api();
            var branca = Nova("notas", Dia);
            // A Nota of only spaces is expected to count as no grade.
            branca.Nota = "  ";
            api.GravarAvaliacao(branca);
            Assert.False(api.ListarSeExisteNotasAoModulo("mod-notas"));

            var nota = Nova("notas", Dia);
            api.GravarAvaliacao(nota);
            Assert.True(api.ListarSeExisteNotasAoModulo("mod-notas"));
            // Deleting the only real grade turns the answer back to false.
            api.ApagaAvaliacao(nota.Id);
            Assert.False(api.ListarSeExisteNotasAoModulo("mod-notas"));
        }

        [Fact]
        public void ListarAvaliacao_GivesTheGrade_OrEmptyFieldsWithTheAskedId()
        {
            var api = Bd.Api();
            var dto = Nova("porid", Dia);
            api.GravarAvaliacao(dto);
            Assert.Equivalent(dto, api.ListarAvaliacao(dto.Id), strict: true);
            // An unknown id gives a DTO with only Id set and every other field at its default.
            Assert.Equivalent(new DTO.Avaliacao { Id = 99999 }, api.ListarAvaliacao(99999), strict: true);
        }

        [Fact]
        public void ListarIDsAvaliacaoADisciplinaEModulo_GivesTheIdsNotDeleted()
        {
            var api = Bd.Api();
            var a = Nova("ids", Dia);
            var b = Nova("ids", Dia);
            var apagada = Nova("ids", Dia);
            var outroModulo = Nova("ids", Dia);
            // Same disciplina but another module, so this grade must not appear in the list.
            outroModulo.Modulo = "outro";
            foreach (var dto in new[] { a, b, apagada, outroModulo }) api.GravarAvaliacao(dto);
            api.ApagaAvaliacao(apagada.Id);

            // Assert.Equal compares in order, so the ids are expected in insert order, a then b.
            Assert.Equal(new[] { a.Id, b.Id }, api.ListarIDsAvaliacaoADisciplinaEModulo("disc-ids", "mod-ids"));
        }

        static DTO.Avaliacao Nova(string caso, DateTime data)
        {
            // Each case word gives its own keys; for example, "ids" gives aluno-ids, disc-ids and
            // mod-ids. Id is left at 0, so the first save inserts.
            return new DTO.Avaliacao { Professor = "prof", Aluno = "aluno-" + caso, Disciplina = "disc-" + caso, Modulo = "mod-" + caso, Data = data, Nota = "14", PK_Ano = 7, AnoLectivo = 2015, PK_Turma = 3 };
        }
    }

    static class Bd
    {
        // The SQL Server stand-in keeps its databases beside the tests: the run starts from new ones.
        static Bd()
        {
            // A static constructor runs once, before Bd is first used, so the files are gone
            // before any test opens a database.
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.db")) File.Delete(file);
        }

        public static API Api(string user = "prof")
        {
            return new API(user);
        }

        public static IDbConnection Dados()
        {
            // The same factory that the migrations use to reach the library's own database.
            return Factory.Conn.OpenDbConnection();
        }

        public static IDbConnection Registo()
        {
            // Opens the same connection string that VersionedHistoryRegistry uses, so this reaches
            // the database where the registry lives.
            return new OrmLiteConnectionFactory(SQL.GetConnectionString(Core.Shared.BdItem.InovarGDL), SqlServerDialect.Provider).OpenDbConnection();
        }

        public static DataServices.DAL.Avaliacao Linha(int id)
        {
            using (var db = Dados())
                return db.GetByIdOrDefault<DataServices.DAL.Avaliacao>(id);
        }

        /// <summary>Runs the SQL with the values as parameters @p0, @p1, ..., and closes the connection.</summary>
        public static void Exec(IDbConnection db, string sql, params object[] values)
        {
            // using (db) closes the connection it is handed, so each call takes a freshly opened
            // one from Dados() or Registo().
            using (db)
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = sql;
                foreach (var value in values)
                {
                    var param = cmd.CreateParameter();
                    param.ParameterName = "@p" + cmd.Parameters.Count;
                    param.Value = value;
                    cmd.Parameters.Add(param);
                }
                cmd.ExecuteNonQuery();
            }
        }
    }
}
