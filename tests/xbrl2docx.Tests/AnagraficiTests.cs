/*
 * Checks that Anagrafici.Push splits a tab-separated line into name:value entries and that
 * value_by_name finds them, or gives null.
 */
using Xunit;

namespace xbrl2docx.Tests {

  public class AnagraficiTests {

    [Fact]
    public void push_e_value_by_name() {

      Anagrafici a = new Anagrafici();
      Assert.True(a.Push("Denominazione:ESEMPIO S.R.L.\tSede:Milano"));
      Assert.Equal("ESEMPIO S.R.L.", a.value_by_name("Denominazione"));
      Assert.Equal("Milano", a.value_by_name("Sede"));
      Assert.Null(a.value_by_name("piva"));
    }

    [Fact]
    public void nomi_minuscoli_prefisso_ang_primo_nome_spazi_iniziali_e_voci_senza_nome() {

      Anagrafici a = new Anagrafici();
      a.Push(":senza nome\t  :spazi\tsenza due punti\tSEDE:  Roma  \tsede:Milano\tUrl:http://x");

      // Names match regardless of case and with an Ang: prefix. The first of SEDE and sede wins,
      // and its value keeps its leading spaces but loses its trailing ones.
      Assert.Equal("  Roma", a.value_by_name("Ang:Sede"));
      Assert.Equal("http://x", a.value_by_name("url"));
      Assert.Null(a.value_by_name(""));
      Assert.Null(a.value_by_name("senza due punti"));
    }
  }
}
