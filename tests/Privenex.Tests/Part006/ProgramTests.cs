/*
 * Launches the built assembly under mono through script, so the program gets a terminal. It sends
 * keys through script's redirected input and collects output asynchronously, checking each stage
 * of the wait, print, wait and exit sequence and a zero exit code.
 */
using System.Diagnostics;
using System.Text;
using System.Threading;
using Privenex.Scrap.Ratificacion.CoreApp;
using Xunit;

namespace Privenex.Tests.Part006
{
    public class ProgramTests
    {
        /// <summary>
        /// El programa de consola corre en una terminal (script le da una pty, como tmux): espera una tecla,
        /// imprime su marca, espera otra tecla y termina.
        /// </summary>
        [Fact]
        public void Main_EsperaTecla_ImprimeMarca_EsperaTecla_Termina()
        {
            var Exe = typeof(AfipRatificacion).Assembly.Location;
            // The script options are -q for quiet, -f to flush output, -e to return the child's
            // exit code and -c for the command, while /dev/null discards the typescript; the
            // exit-code assertion at the end relies on -e.
            var Info = new ProcessStartInfo("script", $"-qfec \"mono '{Exe}'\" /dev/null")
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            var Salida = new StringBuilder();
            using (var P = Process.Start(Info))
            {
                // Output arrives on a thread-pool thread, so appends and reads of the builder take
                // the same lock.
                P.OutputDataReceived += (s, e) => { lock (Salida) Salida.Append(e.Data); };
                P.BeginOutputReadLine();
                // The three-second pause shows the program is blocked on input before any key,
                // neither exiting nor printing early.
                Thread.Sleep(3000);
                Assert.False(P.HasExited);
                lock (Salida) Assert.DoesNotContain("wwwwww", Salida.ToString());
                P.StandardInput.Write('a'); P.StandardInput.Flush();
                // Polls up to 100 times at 100 ms, about ten seconds in all, for the marker after
                // the first key.
                for (int i = 0; i < 100 && !Salida.ToString().Contains("wwwwww"); i++) Thread.Sleep(100);
                lock (Salida) Assert.Contains("wwwwww", Salida.ToString());
                // The short pause confirms the program waits again after printing instead of
                // exiting at once.
                Thread.Sleep(500);
                Assert.False(P.HasExited);
                P.StandardInput.Write('b'); P.StandardInput.Flush();
                Assert.True(P.WaitForExit(10000));
                Assert.Equal(0, P.ExitCode);
            }
        }
    }
}
