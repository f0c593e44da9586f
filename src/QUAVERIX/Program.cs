/*
 * Runs a prompt loop that splits each typed line on spaces and acts on CLEAR, QUIT or ASM. ASM
 * reads isa.txt from the working directory, hands its entries and the source path to a new
 * AssemblerCore, prints the static message that compilation fills, then writes the destination
 * only on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace QUAVERIX
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("|---------- QUAVERIX Assembler Version 0.4 ----------|");
            while (!quit)
            {
                Console.Write(">>");
                command = (Console.ReadLine() ?? "QUIT").Split(' '); //end of input ends like QUIT
                // Split always returns at least one element, so this holds even for an empty line,
                // whose single empty token matches no command.
                if (command.Length > 0)
                {
                    if (command[0].ToUpper() == "CLEAR") //clean the screen
                    {
                        Console.Clear();
                        Console.WriteLine("|---------- QUAVERIX Assembler Version 0.4 ----------|");
                    }
                    if (command[0].ToUpper() == "QUIT") quit = true;
                    if (command[0].ToUpper() == "ASM")
                    {
                        if (command.Length < 3)
                        {
                            Console.WriteLine("Usage: ASM <source> <destination>");
                            continue;
                        }

                        //Create the isa for the compiler ...
                        source = command[1];
                        destination = command[2];

                        List<string[]> isaList = new List<string[]>();
                        isa = "isa.txt";

                        //Checking + reading the isa from the file to add to the ISA Dictionary
                        if (File.Exists(isa) && File.Exists(source))
                        {
                            foreach (string temp in File.ReadAllLines(isa))
                            {
                                // A line containing "//" anywhere is dropped whole; kept lines
                                // become token arrays whose first two tokens AssemblerCore uses as
                                // mnemonic and bit pattern.
                                if (!temp.Contains("//")) isaList.Add(temp.Split(' '));
                            }

                            //start compilation
                            AssemblerCore core = new AssemblerCore();
                            // A fresh core per ASM matters because AssemblerCore keeps adding to
                            // its program, label, variable and ISA collections, and re-adding a
                            // mnemonic to tempISA would throw.
                            core.compileToASCII(source, isaList);
                            Console.WriteLine(AssemblerCore.message);
                            // The exact success text only appears when compileToASCII recorded no
                            // error, since it resets message first.
                            if (AssemblerCore.message == "Compilation Reussie !") core.writeToFile(destination); //no file when there are errors
                        }
                        else
                        {
                            Console.WriteLine("Error: File doesn't exists !");
                        }
                    }
                }
            }
        }

        private static bool quit = false;
        
        //Command
        private static string[] command;

        //compilation vars
        private static string source;
        private static string destination;
        private static string isa;
    }
}
