/*
 * Re-encodes every .csv file in the folder named on the command line. Each file is read with the
 * source encoding, stripped of all single quotes, given a trailing semicolon on lines that lack
 * one, and written back in place with the target encoding. A backup copy is made before each
 * rewrite and deleted once it succeeds. On any exception the loop stops and the current file's
 * backup, if present, is copied back. Progress goes to log.txt beside the executable: StartLog
 * empties it and WriteToLog appends to it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Linq;

namespace ChangeFileEncoding
{
    class Program
    {
        /// <summary>
        /// Expects exactly three arguments: the folder, then the source and target encoding names,
        /// which are resolved through Encoding.GetEncoding.
        /// </summary>
        static void Main(string[] args)
        {           
            string path = "";
            // Declared outside the try so the catch block knows which file's backup to restore.
            string currentFile = "";
            string backupExtension = ".backup";
            StartLog();
            try
            {
                if (args.Length == 3)
                {
                    path = args[0];
                    string from_encoding = args[1];
                    string to_encoding = args[2];                    
                    StartLog();
                    if (Directory.Exists(path))
                    {
                        foreach (string file in Directory.GetFiles(path, "*.csv"))
                        {
                            currentFile = file;
                            if (File.Exists(file))
                            {
                                // Overwrite is true so that a leftover .backup from an earlier
                                // failed run does not make Copy throw.
                                File.Copy(file, file + backupExtension, true);
                                WriteToLog("Backup uspešno generiran: " + file + backupExtension);
                                string[] data_file = File.ReadAllLines(file, System.Text.Encoding.GetEncoding(from_encoding));
                                WriteToLog("Datoteka " + file + " uspešno prebrana z encodingom: " + from_encoding);
                                data_file = data_file.Select(s => s.Replace("'", "")).ToArray();
                                // Trailing whitespace is trimmed only when a semicolon is added:
                                // "a;b  " becomes "a;b;", while "a;b; " keeps its trailing space.
                                data_file = data_file.Select(s => s.TrimEnd().EndsWith(";") ? s : s.TrimEnd() + ";").ToArray();                                
                                File.WriteAllLines(file, data_file, System.Text.Encoding.GetEncoding(to_encoding));
                                WriteToLog("Datoteka " + file + " uspešno convertirana v encoding: " + to_encoding);
                                // The backup is deleted only after WriteAllLines returns, so a
                                // failed write leaves it for the catch block to restore.
                                File.Delete(file + backupExtension);
                                WriteToLog("Backup pobrisan: " + file + backupExtension);
                            }
                            else
                            {
                                WriteToLog("Datoteka " + file + " ne obstaja.");                                
                            }
                        }
                    }
                    else
                    {
                        WriteToLog("Mapa " + path + " ne obstaja.");
                    }
                }
                else
                {
                    WriteToLog("Število podanih parametrov: " + args.Length);
                    WriteToLog("Podani morajo biti točno trije parametri"); 
                }

            }
            catch (Exception e)
            {
                WriteToLog("Zgodila se je napaka. Datoteka bo ostala nespremenjena.");
                WriteToLog("Napaka: " + e.Message);
                // Only the file being processed is restored: files converted earlier in the loop
                // stay converted, and the remaining files are not processed.
                if (File.Exists(currentFile + backupExtension))
                {
                    File.Copy(currentFile + backupExtension, currentFile, true);
                }
            }

        }


        private static void WriteToLog(string text)
        {
            try
            {

                // Any exception while logging is swallowed, so a log failure never interrupts the
                // conversion.
                using (StreamWriter w = new StreamWriter(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).TrimEnd('\\') + @"\log.txt", true))
                {
                    w.WriteLine(text);

                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Opens log.txt with append set to false, so each call empties it before writing a
        /// timestamped header.
        /// </summary>
        private static void StartLog()
        {
            try
            {

                using (StreamWriter w = new StreamWriter(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).TrimEnd('\\') + @"\log.txt", false))
                {
                    w.WriteLine(DateTime.Now.ToString("yyyy_MM_dd HH:mm:ss") + "   ****** Začetek pretvorbe ********");

                }
            }
            catch (Exception)
            {
                
            }
        }

        




    }
}
