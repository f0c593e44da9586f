using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace QUAVERIX
{
    /// <summary>
    /// Two-pass assembler. The first pass records label addresses and variable values, and the
    /// second turns each recognized line into one word built from its ISA pattern. The lists are
    /// never cleared and tempISA.Add throws on a repeated key, so each instance serves one compile
    /// only.
    /// </summary>
    class AssemblerCore
    {
        //Var
        private string hexinst = "";

        //prog
        public List<string> program = new List<string>();
        /// <summary>
        /// Keys are stored as given but looked up with ToUpper, so only upper-case mnemonics in the
        /// ISA can ever match.
        /// </summary>
        public Dictionary<string, string> tempISA = new Dictionary<string, string>();

        //memory
        private List<string[]> instruction = new List<string[]>(); //will contain the assembly code for our instruction
        private List<string[]> findFunction = new List<string[]>(); //the rest of function instruction

        /// <summary>
        /// Holds how many pattern characters each placeholder letter a to f takes up, plus "total",
        /// the number of distinct letters used.
        /// </summary>
        private Dictionary<string, int> numArg = new Dictionary<string, int>(); //argument sizes of the current instruction
        public Dictionary<string, string> VAR = new Dictionary<string, string>(); //Variable as memory
        public Dictionary<string, string> LABEL = new Dictionary<string, string>(); //Gotos
        public Dictionary<string, List<string[]>> FUNCTION = new Dictionary<string, List<string[]>>(); //Functions

        //General
        private string predecodedInst;
        /// <summary>
        /// Counts every source line from 0, blank, LABEL and VAR lines included, so reported line
        /// numbers are zero-based.
        /// </summary>
        private int line_Number = 0;
        private int argLenght = 0; //arguments length

        //instruction counter
        public int line_number_hexa = 0;

        //Error Message
        public static string message;

        public AssemblerCore()  { }

        /// <summary>
        /// Fills the placeholder run for one argument: id is the token index and arg the letter it
        /// binds to. On any error the incoming word is returned unchanged and a line is added to
        /// the message, so later arguments are still filled.
        /// </summary>
        private string checkArg(int id, string[] inst, Dictionary<string, string> VAR, Dictionary<string, string> LABEL, string predecodedInst, Dictionary<string, int> numArg, char arg)
        {
            hexinst = predecodedInst; //on error the word stays as it came in

            //check Variables/Labels(for goto) if there are any
            if (inst[id].StartsWith("$")) //if it's a variable
            {
                if (VAR.ContainsKey(inst[id].Remove(0, 1))) //checking if variable exist
                {
                    if (checkSizeBit(numArg[Convert.ToString(arg)], VAR[inst[id].Remove(0, 1)])) //checking if variable is within the size
                    {
                        int tempVar = HexToInt(VAR[inst[id].Remove(0, 1)]); //converting hex to integer
                        string makeShort = IntToHex(tempVar, numArg[Convert.ToString(arg)]); //converting down to the correct size
                        // Replace substitutes every run of exactly this many letters, padded by
                        // IntToHex to that width, e.g. "bb" with value 5 gives "05".
                        hexinst = predecodedInst.Replace(ArgcountToString(arg, numArg[Convert.ToString(arg)]), makeShort); //replace the argument count with its value
                    }
                    else //if size is larger
                    {
                        message += "erreur: argument" + id + "trop grand" + Environment.NewLine; //size problem
                    }
                }
                else //if variable doesn't exists
                {
                    message += "Erreur Variable indefinie: " + inst[id] + Environment.NewLine; //undefined variable
                }
            }
            else if (inst[id].StartsWith("*")) //if it's a label use for goto
            {
                if (LABEL.ContainsKey(inst[id].Remove(0, 1)))
                {
                    int temp = HexToInt(LABEL[inst[id].Remove(0, 1)]); //same as above
                    string makeShort = IntToHex(temp, numArg[Convert.ToString(arg)]);
                    hexinst = predecodedInst.Replace(ArgcountToString(arg, numArg[Convert.ToString(arg)]), makeShort);
                }
                else
                {
                    message += "Erreur Label indefini: " + inst[id] + Environment.NewLine;
                }
            }
            else //normal procedure
            {
                if (checkSizeBit(numArg[Convert.ToString(arg)], inst[id])) //if within range
                {
                    int temp = HexToInt(inst[id]);
                    string makeShort = IntToHex(temp, numArg[Convert.ToString(arg)]);
                    hexinst = predecodedInst.Replace(ArgcountToString(arg, numArg[Convert.ToString(arg)]), makeShort);
                }
                else
                {
                    message += "erreur: argument" + id + "trop grand" + Environment.NewLine;
                }
            }

            return hexinst;
        }

        private static int HexToInt(string hex)
        {
            return Int32.Parse(hex, System.Globalization.NumberStyles.AllowHexSpecifier);
        }

        private static string IntToHex(int num, int size)
        {
            return num.ToString("X" + size);
        }
        private static string IntToHex(int num)
        {
            return num.ToString("X");
        }

        private static string ArgcountToString(char arg, int count)
        {
            string temp = "";
            for (int i = 0; i < count; i++)
            {
                temp += arg;
            }

            return temp;
        }

        /// <summary>
        /// True only when value parses as hex and fits in size hex digits. Size 2 gives maxVal 256,
        /// so "FF" (255) passes and "100" (256) fails. Empty or non-hex text fails.
        /// </summary>
        private static bool checkSizeBit(int size, string value)
        {
            int maxVal = Convert.ToInt32(Math.Pow(2, size * 4));
            if (value != "" && Int32.TryParse(value, System.Globalization.NumberStyles.AllowHexSpecifier, null, out int intVal) && maxVal > intVal) //not hex is no valid value
            {
                return true;
            }
            else return false;
        }

        //public compile function that take path to the file, and the ISA to use

        public List<string> compileToASCII(string path, List<string[]> isa)
        {
            message = ""; //initialise message
            foreach (string temp in File.ReadAllLines(path)) //read every instructions
            {
                instruction.Add(temp.Split(' ')); //split(spaceDelimit) and tokenize assembly code
            }

            foreach (string[] temp in isa)
            {
                // Each ISA row needs at least two tokens: the mnemonic, then the pattern.
                tempISA.Add(temp[0], temp[1]); //extracting ISA
            }
            numArg["total"] = 0;

            int hexIndex = 0;
            for (int i = 0; i < instruction.Count; i++)
            {
                string[] temp = instruction[i];
                // Counted before the LABEL check, so a label gets the number of recognized
                // instruction lines above it. A label after three instructions maps to "3". Labels
                // are all known before the main loop, so forward jumps resolve.
                if (tempISA.ContainsKey(temp[0].ToUpper())) hexIndex++;
                if (temp[0].ToUpper() == "LABEL" && temp.Length > 1) //if we found label
                {
                    if (LABEL.ContainsKey(temp[1])) message += "Erreur Label deja defini: " + temp[1] + Environment.NewLine;
                    else LABEL.Add(temp[1], IntToHex(hexIndex)); //keep track of label in dictionary, depending compilation scope
                }
                if (temp[0].ToUpper() == "VAR" && temp.Length > 2) //if we found variable
                {
                    // A later VAR with the same name overwrites the earlier one. The value stays
                    // as hex text and is checked against the field size only where it is used.
                    VAR[temp[1]] = temp[2]; //keep its hex value in dictionary
                }
            }

            //Main compilation loop
            foreach (string[] temp in instruction)
            {
                numArg["total"] = 0; //Reset Argument count

                // Split(' ') keeps empty tokens, so a doubled or trailing space counts as an extra
                // argument.
                argLenght = temp.Length - 1;

                if (tempISA.TryGetValue(temp[0].ToUpper(), out predecodedInst)) //if instruction is recognized from the ISA Dictionary
                {
                    // Only lower-case a to f act as placeholders, so constant hex digits in a
                    // pattern have to be upper-case.
                    numArg["a"] = predecodedInst.Count(x => x == 'a');
                    numArg["b"] = predecodedInst.Count(x => x == 'b');
                    numArg["c"] = predecodedInst.Count(x => x == 'c');
                    numArg["d"] = predecodedInst.Count(x => x == 'd');
                    numArg["e"] = predecodedInst.Count(x => x == 'e');
                    numArg["f"] = predecodedInst.Count(x => x == 'f');

                    //incrementing total by 1 if argument exist
                    if (numArg["a"] > 0) numArg["total"] += 1;
                    if (numArg["b"] > 0) numArg["total"] += 1;
                    if (numArg["c"] > 0) numArg["total"] += 1;
                    if (numArg["d"] > 0) numArg["total"] += 1;
                    if (numArg["e"] > 0) numArg["total"] += 1;
                    if (numArg["f"] > 0) numArg["total"] += 1;

                    //verif des erreurs
                    if (argLenght != numArg["total"])
                    {
                        message += "Erreur nombre d'argument incorrecte !  ligne:" + line_Number + Environment.NewLine;
                        message += "instruction debug: ";
                        foreach (string tem in temp)
                        {
                            message += tem + " ";
                        }
                        message += Environment.NewLine;
                    }
                    else
                    {
                        // Tokens bind by position: token 1 to 'a', token 2 to 'b', and so on. Each
                        // call works on the word left by the one before.
                        if (argLenght > 0) hexinst = checkArg(1, temp, VAR, LABEL, predecodedInst, numArg, 'a');
                        if (argLenght > 1) hexinst = checkArg(2, temp, VAR, LABEL, hexinst, numArg, 'b');
                        if (argLenght > 2) hexinst = checkArg(3, temp, VAR, LABEL, hexinst, numArg, 'c');
                        if (argLenght > 3) hexinst = checkArg(4, temp, VAR, LABEL, hexinst, numArg, 'd');
                        if (argLenght > 4) hexinst = checkArg(5, temp, VAR, LABEL, hexinst, numArg, 'e');
                        if (argLenght > 5) hexinst = checkArg(6, temp, VAR, LABEL, hexinst, numArg, 'f');
                        if (argLenght == 0) hexinst = predecodedInst;
                        Console.WriteLine(line_number_hexa + " $ " + hexinst);
                        // The word is added even when an argument failed, but the non-empty
                        // message then stops the file from being written.
                        program.Add(hexinst);
                        line_number_hexa += 1;
                    }

                }
                else if(temp[0] != string.Empty && temp[0].ToUpper() != "LABEL" && temp[0].ToUpper() != "VAR") //if the dictionary ISA doesn't contain the instruction and the line isn't empty
                {
                    message += "instruction non reconnue !  ligne:" + line_Number + Environment.NewLine;
                }
                line_Number++;
            }

            // Program compares against this exact text to decide whether to write the output.
            if (message == "")
            {
                message = "Compilation Reussie !";
            }

            return program;
        }

        public void writeToFile(string path)
        {
            // Written as the first line, followed by one word per line.
            string header = "v2.0 raw";
            List<string> temp = new List<string>();
            temp.Add(header);
            temp.AddRange(program);
            File.WriteAllLines(path, temp); //writing to file
        }
    }
}
