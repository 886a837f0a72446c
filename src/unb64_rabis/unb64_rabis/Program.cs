/*
 * Reads each file in a source directory that matches a mask, takes the text between the first
 * opening and closing sen:Object tags, decodes it as base64, and writes the bytes as windows-1251
 * text to a new file in a destination directory. Main turns the arguments into the mask and two
 * directories, lists the matching files, then processes them one by one. Usage prints the syntax
 * when there are no arguments or a given directory is absent.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace unb64_rabis
{
    class Program
    {
        static int Main(string[] args)
        {
            // src and dest default to the current directory; this stays in effect for one argument
            // or for four or more, since the switch has no default branch.
            string fmask, src = ".", dest = ".", tag;

            // Check for zero arguments. print usage and exit
            if (args.Length == 0)
            {
                Usage();
                // -1 marks a usage or directory error, while a finished run returns 0 even if some
                // files lacked the tag.
                return -1;
            }
            else
            {
                // have parameters. 

                // at the moment acknowledge file mask given
                fmask = args[0].ToString();

                switch (args.Length)
                {
                    // 2 we have a source directory where
                    //   files to be processed reside
                    case 2:
                        if(Directory.Exists(args[1].ToString()))
                        {
                            src = args[1].ToString();
                            // With only a source directory given, output lands beside the input
                            // files.
                            dest = src;
                        }
                        else
                        {
                            Console.WriteLine("Source directory specified: " + args[1].ToString() + " does not exist");
                            Usage();
                            return -1;
                        }

                        break;

                    // 3 we have a destination directory where
                    //   the processed files should land
                    case 3:
                        if (Directory.Exists(args[1].ToString()))
                        {
                            src = args[1].ToString();
                            dest = src;
                        }
                        else
                        {
                            Console.WriteLine("Source directory specified: " + args[1].ToString() + " does not exist");
                            Usage();
                            return -1;
                        }

                        if(Directory.Exists(args[2].ToString()))
                        {
                            dest = args[2].ToString();
                        }
                        else
                        {
                            Console.WriteLine("Destination directory specified: " + args[2].ToString() + " does not exist");
                            Usage();
                            return -1;
                        }
                        break;
                }// switch

                // fmask may hold * and ? wildcards and is matched against file names in src only,
                // not its subdirectories.
                string[] files = Directory.GetFiles(src, fmask);

                Console.WriteLine("Files to be processed:");
                foreach(string file in files)
                    Console.WriteLine("\t"+file);
                Console.WriteLine("");
                
                foreach(string file in files)
                {

                    string line = "";

                    // for xml file containing only one line we can take alternative approach ...
                    line = File.ReadAllText(@file);
                    int start_idx, stop_idx;

                    start_idx = line.IndexOf("<sen:Object>");
                    stop_idx = line.IndexOf("</sen:Object>");

                    if (start_idx != -1 && stop_idx != -1)
                    {
                        // 12 is the length of "<sen:Object>", so the slice starts just past the
                        // opening tag; for "<sen:Object>QQ==</sen:Object>", start is 0 and stop is
                        // 16, giving Substring(12, 4) = "QQ==".
                        line = line.Substring(start_idx + 12, stop_idx - start_idx - 12);

                        byte[] data = Convert.FromBase64String(line);
                        
                        // The decoded bytes are read as windows-1251 text, and the output file is
                        // written in that same encoding.
                        Encoding enc = Encoding.GetEncoding("windows-1251");
                    
                        string result = enc.GetString(data);

                        // write to a different file
                        File.WriteAllText(dest + Path.DirectorySeparatorChar + Path.GetFileName(file) + ".xml", result, enc);

                        Console.WriteLine("File " + file + " processed successfully");
                        Console.WriteLine("Output file: " + dest + Path.DirectorySeparatorChar + Path.GetFileName(file) + ".xml");
                    }
                    else
                        Console.WriteLine("Error processing file: " + file + "\r\n <sen:Object> tag not found!");
                }// foreach

                return 0;
            }// if
        }// main

        /// <summary>
        /// Both directory arguments shown in brackets are optional.
        /// </summary>
        private static void Usage()
        {
            Console.WriteLine("Utility to unpack base64 encoded XMLs from RABIS-NP\r\n");
            Console.WriteLine("Usage: unb64_rabis <file mask> (source dir) (destination dir)");
        }
    }// prog
}// namespace
