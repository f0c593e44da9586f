/*
 * Runs the built QUAVERIX program as a child process in a new temporary folder for each test,
 * feeds it shell commands on standard input and checks the printed text and any files it leaves
 * behind. Type is the only launch point. Asm copies isa.txt into the folder and writes a source
 * file, then types one ASM command followed by QUIT. The folder is created when the test object is
 * built, and Dispose deletes it with its contents.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace QUAVERIX.Tests
{
    // Each test starts the built program in a folder of its own and types at its >> prompt.
    public class ShellTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("quaverix").FullName;

        public void Dispose() => Directory.Delete(folder, true);

        private string Type(string input)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "QUAVERIX.dll"))
            {
                WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true
            };
            using Process program = Process.Start(start);
            program.StandardInput.Write(input);
            // Closing standard input gives the program end of input, so a run whose commands lack
            // QUIT still finishes, and ReadToEnd returns once it stops writing.
            program.StandardInput.Close();
            string output = program.StandardOutput.ReadToEnd();
            program.WaitForExit();
            // A nonzero exit fails the test even when the output matched.
            Assert.Equal(0, program.ExitCode);
            return output;
        }

        private string Asm(params string[] source)
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, "isa.txt"), Path.Combine(folder, "isa.txt"));
            File.WriteAllLines(Path.Combine(folder, "prog.asm"), source);
            return Type("ASM prog.asm prog.hex\nQUIT\n");
        }

        [Fact]
        public void Shell_UsageMissingIsaClearQuit()
        {
            string output = Type("ASM prog.asm\nASM prog.asm prog.hex\nCLEAR\nQUIT\nASM prog.asm\n");

            // Splitting yields one more piece than there are occurrences, so exactly one usage
            // line shows the ASM typed after QUIT was never read.
            Assert.Equal(1, output.Split("Usage: ASM <source> <destination>").Length - 1);
            Assert.Contains(">>Error: File doesn't exists !", output);
            // A length of 3 means the banner appears twice in this run.
            Assert.Equal(3, output.Split("|---------- QUAVERIX Assembler Version 0.4 ----------|").Length);
            Assert.False(File.Exists(Path.Combine(folder, "prog.hex")));

            File.Copy(Path.Combine(AppContext.BaseDirectory, "isa.txt"), Path.Combine(folder, "isa.txt"));
            Assert.Contains(">>Error: File doesn't exists !\n>>", Type("ASM prog.asm prog.hex\n")); // missing source, input ends without QUIT
        }

        [Fact]
        public void Asm_ListsWordsWithLabelsAndWritesRawImage()
        {
            string output = Asm("LDI 1 05", "LABEL loop", "ADD 1 1 2", "", "OUT 1", "JMP *end", "NOP", "LABEL end", "JMP *loop");

            // Labels and the blank line take no address, so loop falls before word 1 and end
            // before word 5, matching the jump words 4001 and 4005.
            Assert.Contains("0 $ 2105\n1 $ 3112\n2 $ 1001\n3 $ 4005\n4 $ 0000\n5 $ 4001\nCompilation Reussie !\n>>", output);
            Assert.Equal(new[] { "v2.0 raw", "2105", "3112", "1001", "4005", "0000", "4001" }, File.ReadAllLines(Path.Combine(folder, "prog.hex")));
        }

        [Fact]
        public void Asm_ReportsEachError()
        {
            string output = Asm("NOP", "ADD 1 2", "MUL 1 2", "LDI 1 100", "OUT $x", "JMP *nowhere", "OUT zz", "LABEL x", "LABEL x");

            // Line numbers in messages count from 0, so ADD 1 2, the second source line, is
            // reported as ligne:1, and the duplicate label error is printed before the per-line
            // errors.
            Assert.Contains("0 $ 0000\n1 $ 21bb\n2 $ 100a\n3 $ 4aaa\n4 $ 100a\nErreur Label deja defini: x\nErreur nombre d'argument incorrecte !  ligne:1\ninstruction debug: ADD 1 2 \n"
                + "instruction non reconnue !  ligne:2\nerreur: argument2trop grand\n"
                + "Erreur Variable indefinie: $x\nErreur Label indefini: *nowhere\nerreur: argument1trop grand\n", output);
            Assert.DoesNotContain("Compilation Reussie !", output);
            // When any error is reported, no hex file is written.
            Assert.False(File.Exists(Path.Combine(folder, "prog.hex")));
        }

        [Fact]
        public void Asm_VarValuesInWordsAndTooLarge()
        {
            // $one and $two are used before their VAR lines yet still resolve into 212A, and VAR
            // lines add no words.
            string output = Asm("VAR big 10", "LDI $one $two", "VAR one 1", "VAR two 2A", "OUT $big");

            Assert.Contains("0 $ 212A\n", output);
            Assert.Contains("erreur: argument1trop grand\n", output);
            Assert.DoesNotContain("non reconnue", output);
        }
    }
}
