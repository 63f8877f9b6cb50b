/*
 * Reads a card folder named on the command line into a Summary, prints what it holds, and can
 * write that Summary out again as a new card. The TMXReader returns a card that lists its task
 * files. The program prints those files, then ReadFiles fills the one Summary that all later steps
 * use. If reading throws, the log messages collected so far are printed and the program returns 1.
 * Otherwise Print shows the Summary, and a second argument makes TMXWriter write it to that folder
 * under a fresh Source. Exit codes are 2 for usage, 1 for a failed read and 0 for success.
 */
using System;
using System.IO;
using System.Linq;
using Brimeto.Ag.FarmModel;
using Brimeto.Ag.FarmModel.TMX;

namespace Example
{
    /// <summary>
    /// Does a host's part: lists a card's task files, reads the card into a summary and prints what
    /// it holds, then, given an output folder, writes the summary there as a new card.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Without a card folder there is nothing to read, so the usage text is printed and 2
            // is returned, which keeps it apart from the 1 of a failed read.
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- <card folder> [<output folder>]");
                return 2;
            }

            // The Summary is created before the try so that the catch block can still print the
            // messages logged before the failure.
            var summary = new Summary();
            try
            {
                // The card lists its task files here, and their properties are printed before
                // ReadFiles loads anything into the summary.
                var card = new TMXReader().ValidateFolder(args[0]);
                Console.WriteLine($"Card {card.Folder}");
                foreach (var file in card.Files)
                    Console.WriteLine($"  task file {file.Name}: client {file.Properties["Client"]}, farm {file.Properties["Farm"]}, " +
                                      $"field {file.Properties["Field"]}, start {file.Properties["StartTime"]:u}");
                card.ReadFiles(summary);
            }
            catch (Exception ex)
            {
                // The log is printed before the error so that any messages gathered up to the
                // exception appear together with it.
                PrintLog(summary);
                Console.Error.WriteLine($"Reading failed: {ex.Message}");
                return 1;
            }

            Print(summary);
            // The try block covers only reading; printing and writing run after it.
            if (args.Length > 1)
            {
                // For args[1] = "out/card2/", GetFullPath makes the path absolute and
                // TrimEndingDirectorySeparator drops the final slash, so GetFileName gives
                // "card2". Without the trim it would give an empty name.
                summary.Source = new Source { Guid = Guid.NewGuid(), FileName = Path.GetFileName(Path.TrimEndingDirectorySeparator(Path.GetFullPath(args[1]))) };
                new TMXWriter().WriteFiles(summary, args[1]);
                // The reported path is built here from args[1] plus AgData; it is not a value
                // returned by WriteFiles.
                Console.WriteLine($"Wrote {Path.Combine(args[1], "AgData")}");
            }

            return 0;
        }

        private static void Print(Summary summary)
        {
            foreach (var field in summary.Fields)
            {
                // A field with no farm or client prints "-", and a null boundary counts as 0
                // polygons.
                Console.WriteLine($"Field {field.Name} (farm {field.Farm?.Name ?? "-"}, client {field.Farm?.Client?.Name ?? "-"}), " +
                                  $"boundary of {field.Boundary?.Count ?? 0} polygons");
                foreach (var landmark in field.Landmarks)
                    Console.WriteLine($"  landmark {landmark.Name}: {landmark.Type}");
                foreach (var group in field.GuidanceGroups)
                    Console.WriteLine($"  guidance {group.Name}: {string.Join(", ", group.Patterns.Select(o => $"{o.GetType().Name} {o.Name}"))}");
            }

            foreach (var product in summary.Products)
                Console.WriteLine($"Product {product.Name}: {product.GetType().Name}, {product.Form}, {product.DefaultRate} {product.Units}/m2" +
                                  (product is Seed seed ? $", crop {seed.Crop?.Name}" : ""));
            foreach (var crop in summary.Crops)
                Console.WriteLine($"Crop {crop.Name}: {crop.MasterCrop}");
            foreach (var vehicle in summary.Vehicles)
                Console.WriteLine($"Vehicle {vehicle.Name}: {vehicle.Type}, profiles {string.Join(", ", vehicle.Profiles.Select(o => o.Name))}");
            foreach (var implement in summary.Implements)
                Console.WriteLine($"Implement {implement.Name}: width {implement.Width}, profiles {string.Join(", ", implement.Profiles.Select(o => o.Name))}");
            foreach (var person in summary.Operators)
                Console.WriteLine($"Operator {person.Name}");
            foreach (var task in summary.Tasks)
            {
                Console.WriteLine($"Task {task.Name}: {task.Type} on {task.Field?.Name ?? "-"}");
                foreach (var session in task.Sessions)
                {
                    // Only the first operator, vehicle and implement of each session are shown. An
                    // empty list makes FirstOrDefault null, the whole ?. chain null, and the
                    // output "-".
                    Console.WriteLine($"  session {session.StartUTC:u} to {session.EndUTC:u}, operator {session.Operators.FirstOrDefault()?.Operator.Name ?? "-"}, " +
                                      $"vehicle {session.Vehicles.FirstOrDefault()?.Vehicle.Name ?? "-"}, implement {session.Implements.FirstOrDefault()?.Implement.Name ?? "-"}");
                    foreach (var set in session.DataSets)
                        Console.WriteLine($"    data set {set.Name}: {set.Samples.Count} samples of {string.Join(", ", set.SensorUses.Select(o => o.Sensor.Name))}");
                }
            }

            // The log messages come last, after all model items have been printed.
            PrintLog(summary);
        }

        private static void PrintLog(Summary summary)
        {
            foreach (var log in summary.LogMessages)
                Console.WriteLine($"{log.StatusCode}: {log.Message}{(log.FileName == null ? "" : $" ({log.FileName})")}");
        }
    }
}
