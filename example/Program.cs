/*
 * Reads a map file into a StubRepository, starts a LocationCorrector on it with a TopologyUtil
 * centred on the map's origin, then runs a script file one line at a time. Text after '#' is
 * dropped, the rest is split on whitespace, and blank lines are skipped. runCommand picks the
 * action from the first word. One output packet and one result object are shared by every fix
 * command. Lines with bad numbers, unknown names or too few words are reported and skipped, and
 * the run goes on.
 */
using System;
using System.IO;
using System.Linq;
using selnovia.common.gps;
using selnovia.common.lc;
using selnovia.common.util;
using selnovia.lc;
using selnovia.stubs;

namespace selnovia.example
{
    /// <summary>
    /// Loads a map into the stub repository and drives the Location Corrector with a script,
    /// printing one line for each GPS fix.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: example <map file> <script file>");
                // Exit code 2 means too few arguments; 0 is returned even when script lines
                // failed.
                return 2;
            }
            StubRepository repository = new StubRepository(File.ReadAllLines(args[0]));
            LocationCorrector corrector = new LocationCorrector();
            // The corrector's metre plane is centred on the origin read from the map file.
            corrector.init(repository, new TopologyUtil(repository.m_originLat, repository.m_originLon));
            GPSPacket outPacket = new GPSPacket();
            LCResult result = new LCResult();
            string[] lines = File.ReadAllLines(args[1]);
            // lineNumber counts from 1 so that error messages match the script's line numbers.
            for (int lineNumber = 1; lineNumber <= lines.Length; lineNumber++)
            {
                // A null separator array with RemoveEmptyEntries splits on any run of whitespace,
                // so "fix 1000 GPS_VALID ... # note" loses the note.
                string[] words = lines[lineNumber - 1].Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    if (words.Length > 0)
                    {
                        runCommand(corrector, words, outPacket, result);
                    }
                }
                catch (Exception e) when (e is FormatException || e is OverflowException || e is IndexOutOfRangeException)
                {
                    // Reported on standard output along with the fix lines, quoting the whole
                    // script line and the exception message.
                    Console.WriteLine("line " + lineNumber + ": " + lines[lineNumber - 1] + " (" + e.Message + ")");
                }
            }
            return 0;
        }

        private static void runCommand(LocationCorrector corrector, string[] words, GPSPacket outPacket, LCResult result)
        {
            // For "diff" the second word is joined to the key, so "diff on" and "diff off" match
            // and "diff x" falls to default; a bare "diff" fails at words[1] and is reported as an
            // IndexOutOfRangeException.
            switch (words[0] + (words[0] == "diff" ? " " + words[1] : ""))
            {
                case "route":
                    // The two flags are found anywhere among the words, so "route 1 2 3 4 5
                    // pedestrian" gives reroute false and pedestrian true.
                    corrector.initRoute(int.Parse(words[1]), int.Parse(words[2]), int.Parse(words[3]), int.Parse(words[4]),
                            int.Parse(words[5]), words.Contains("reroute"), words.Contains("pedestrian"));
                    break;
                case "fix":
                    GPSPacket packet = new GPSPacket();
                    packet.m_time = int.Parse(words[1]);
                    packet.m_creationTime = packet.m_time;
                    // The status is written as a GPSStatus constant name, for example GPS_VALID,
                    // which resolves to 1.
                    packet.m_status = constant(typeof(GPSStatus), words[2]);
                    packet.m_lat = int.Parse(words[3]);
                    packet.m_lon = int.Parse(words[4]);
                    packet.m_heading = int.Parse(words[5]);
                    packet.m_velocity = int.Parse(words[6]);
                    packet.m_posAccuracy = int.Parse(words[7]);
                    packet.m_numberOfSatellites = int.Parse(words[8]);
                    int status = corrector.filter(packet, outPacket, result);
                    // Prints the time, the status name found by its value among the LCStatus
                    // fields, each LCResult field except m_status with its "m_" prefix cut off (as
                    // in linkID=...), and the output packet's position.
                    Console.WriteLine(words[1] + " " + typeof(LCStatus).GetFields().First(f => (int)f.GetValue(null) == status).Name + " "
                            + string.Join(" ", typeof(LCResult).GetFields().Where(f => f.Name != "m_status").Select(f => f.Name.Substring(2) + "=" + f.GetValue(result)))
                            + " outLat=" + outPacket.m_lat + " outLon=" + outPacket.m_lon);
                    break;
                case "cancel":
                    corrector.cancelRoute();
                    break;
                case "reset":
                    corrector.resetGPSdata();
                    break;
                case "diff on":
                case "diff off":
                    corrector.UseDiffCorrection(words[1] == "on");
                    break;
                case "candidates":
                    LCRepository.dumpCandidates("candidates");
                    break;
                default:
                    // Main catches this and reports the line.
                    throw new FormatException("unknown command");
            }
        }

        /// <summary>
        /// The value of the named constant of the class.
        /// </summary>
        private static int constant(Type type, string name)
        {
            // The lookup is by exact, case-sensitive name among the type's public static fields;
            // the const fields of GPSStatus qualify.
            System.Reflection.FieldInfo field = type.GetField(name);
            if (field == null)
            {
                throw new FormatException("unknown " + type.Name + " " + name);
            }
            return (int)field.GetValue(null);
        }
    }
}
