// Example host: does the programmer host software's part for the algo on one simulated socket.
using System;
using System.IO;
using System.Linq;
using AlgoInfIRPS5401;
using AlgoPhy;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

// The --empty-socket flag is recognised only as the first argument. It makes the algo run with no
// simulated chip in the socket.
bool emptySocket = args.FirstOrDefault() == "--empty-socket";
// Every remaining argument is a command or a command's argument. Commands run in order against one
// algo that is initialised once.
var commands = args.Skip(emptySocket ? 1 : 0).ToArray();
// The exit code is 2 for a usage error, 1 if any command failed, and 0 otherwise.
if (commands.Length == 0)
{
    Console.WriteLine("usage: [--empty-socket] COMMAND [ARG] ...   commands: info, socket, load FILE, program FILE, verify FILE, read OUT");
    return 2;
}

var algo = new AlgoIRPS5401 { FpgaApi = new VhdlMB3_V03Api(emptySocket ? null : new Irps5401Chip()) };
algo.Init();
bool failed = false;

for (int i = 0; i < commands.Length; i++)
{
    string command = commands[i];
    // Only these four commands consume the next argument, by advancing i. If one of them comes
    // last, arg stays null, its when guard fails, and default reports the missing argument. For
    // example, "load a.mic info" loads a.mic and then runs info.
    string arg = command is "load" or "program" or "verify" or "read" && i + 1 < commands.Length ? commands[++i] : null;
    try
    {
        switch (command)
        {
            case "info":
                Console.WriteLine($"info: {algo.Name}, part {algo.PartNames[0]} ({algo.DevicePackage}), DriverId 0x{algo.DriverId:X8}");
                Console.WriteLine($"info: device {algo.CollectDeviceInfo()}, continuity test {algo.DoContinuityTest()}");
                break;
            case "socket":
                Console.WriteLine(algo.DoEmptySocketTest() ? "socket: empty" : "socket: IRPS5401 found");
                break;
            case "load" when arg != null:
                var image = Load(arg);
                Console.WriteLine(image == null ? "load: failed" : $"load: 0x{image.Length:X} bytes, UserImageNumber {algo.UserImageNumber}");
                // A refused file only marks the run as failed. The loop still goes on to the next
                // command.
                failed |= image == null;
                break;
            case "program" when arg != null:
            case "verify" when arg != null:
                var data = Load(arg);
                if (data == null)
                {
                    failed = true;
                    // This break leaves only the switch, so the following commands still run.
                    break;
                }
                // RunJob throws ViperException when a step fails, so "passed" is printed only
                // after the whole queue has run.
                RunJob(command == "program" ? ExecutionFlowType.Program : ExecutionFlowType.Verify, data);
                Console.WriteLine($"{command}: passed");
                break;
            case "read" when arg != null:
                // Read always uses the first region, into a buffer the size of that region.
                var region = algo.MemoryRegions[0];
                var dump = new MultiSlice { Data = new byte[region.Size], Length = region.Size };
                // The read runs as afterQueue: after the queue's steps, and before power down. No
                // image is passed because data is only written on transaction steps.
                RunJob(ExecutionFlowType.Read, null, () => ((IProduceDataV3)Operation(region, "Read")).Read(dump));
                File.WriteAllBytes(arg, dump.Data);
                Console.WriteLine($"read: 0x{dump.Data.Length:X} bytes to {arg}");
                break;
            default:
                Console.WriteLine($"{command}: unknown command or missing argument");
                failed = true;
                break;
        }
    }
    catch (ViperException e)
    {
        // Only ViperException is caught here. Any other exception ends the program instead of
        // marking the command as failed.
        Console.WriteLine($"{command}: failed: {e.Message.Trim()}");
        failed = true;
    }
}
return failed ? 1 : 0;

// Detects and translates a data file as the host does; null when the algo refuses it.
byte[] Load(string file)
{
    // Item2 is printed whether or not the file is accepted, so the reason for a refusal is shown.
    var detected = algo.DetectTranslatedImage(file);
    Console.WriteLine($"{file}: {detected.Item2}");
    if (!detected.Item1)
        return null;
    // The translation goes through a temporary file because TranslateImage writes to a stream.
    // That file is read back into memory and then deleted.
    string translated = Path.GetTempFileName();
    using (var stream = new FileStream(translated, FileMode.Create))
        algo.TranslateImage(file, stream);
    var bytes = File.ReadAllBytes(translated);
    File.Delete(translated);
    return bytes;
}

// Powers up, runs the algo's operation queue in order, then powers down, also after a failure.
void RunJob(ExecutionFlowType type, byte[] image, Action afterQueue = null)
{
    // PowerUp runs outside the try, so if PowerUp itself throws, PowerDown is not run.
    algo.PowerUp.Run();
    try
    {
        // Only region 0 is passed, so the transactions can list only that region.
        foreach (var step in algo.ConstructOperationQueue(type, new[] { 0 }))
        {
            // Steps without an operation are printed by their type name, the same naming the queue
            // tests compare against.
            Console.WriteLine($"  {step.Operation?.Name ?? step.Type.ToString()}");
            if (step.Type == DriverOperationType.Operation)
                ((IRun)step.Operation).Run();
            else if (step.Type != DriverOperationType.EndJobTransaction)
            {
                // StartJobTransaction programs the listed regions, EndVerifyJobTransaction verifies them.
                foreach (var region in step.Regions.Select(r => algo.MemoryRegions[r]))
                {
                    // Single throws if the region has no operation of that name, or more than one.
                    // That exception is not a ViperException, so the command loop does not catch
                    // it.
                    var operation = (IConsumeDataV3)Operation(region, step.Type == DriverOperationType.StartJobTransaction ? "Program" : "Verify");
                    // The image must be no longer than the region, or the CopyTo in Slice throws.
                    var slice = Slice(region, image);
                    operation.BeginWrite(slice);
                    operation.EndWrite(slice);
                }
            }
        }
        // afterQueue runs inside the try, so power down follows it even when it fails.
        afterQueue?.Invoke();
    }
    finally
    {
        algo.PowerDown.Run();
    }
}

IOperation Operation(IMemoryRegion region, string name) => region.Operations.Single(o => o.Name == name);

// The region's slice: the region's size, the image's bytes at its start, Length the image's length.
MultiSlice Slice(IMemoryRegion region, byte[] image)
{
    var slice = new MultiSlice { Data = new byte[region.Size], Length = image.Length };
    image.CopyTo(slice.Data, 0);
    return slice;
}
