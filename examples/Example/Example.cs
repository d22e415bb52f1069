// The library's short example: open a session, read the controller's texts, write a 32-bit integer
// variable and a float table, read them back, close the session.
//
//   mono Example.exe [host] [port] [integer variable tag] [float table tag]
using System;
using System.Globalization;
using Pelsarix.Controller;
using static Pelsarix.Controller.Controller;

/// <summary>
/// Runs one fixed sequence of calls against a controller and reports through the exit code: 0 when
/// every call succeeded, 1 at the first call that did not.
/// </summary>
static class Example
{
    static int Main(string[] args)
    {
        string sHost = args.Length > 0 ? args[0] : "127.0.0.1";
        // A port that is not a plain integer makes int.Parse throw before any connection is tried,
        // so the program ends with an exception rather than exit code 1.
        int i32Port = args.Length > 1 ? int.Parse(args[1], CultureInfo.InvariantCulture) : 22001;
        string sIntegerTag = args.Length > 2 ? args[2] : "Counter";
        string sTableTag = args.Length > 3 ? args[3] : "Curve";

        using (Controller controller = new Controller())
        {
            // A failed open returns 1 before the try block, so CloseSession is not called for a
            // session that never opened; the using block still disposes the controller.
            if (!Check(controller, "OpenSession", controller.OpenSession(sHost, i32Port, 2000)))
                return 1;
            try
            {
                string sFirmware, sPartNumber, sStrategy;
                // The || chain stops at the first failed call, so later calls are skipped and
                // their out values are never printed.
                if (!Check(controller, "ReadItem", controller.ReadItem(Item.eItemTypes.firmwareversion, out sFirmware))
                    || !Check(controller, "ReadItem", controller.ReadItem(Item.eItemTypes.partnumber, out sPartNumber))
                    || !Check(controller, "ReadItem", controller.ReadItem(Item.eItemTypes.strategyname, out sStrategy)))
                    return 1;
                Console.WriteLine("Controller " + sPartNumber + ", firmware " + sFirmware + ", strategy " + sStrategy);

                int i32Value;
                float[] f32aryTable;
                // The reads come after both writes and use the same tags, so the printed values
                // show what the controller holds after the writes.
                if (!Check(controller, "Write32BitIntegerVariable", controller.Write32BitIntegerVariable(sIntegerTag, false, 1234))
                    || !Check(controller, "Write32BitFloatTable", controller.Write32BitFloatTable(sTableTag, false, new[] { 1.5f, 2.25f, -3f }, 0, 3))
                    || !Check(controller, "Read32BitIntegerVariable", controller.Read32BitIntegerVariable(sIntegerTag, false, out i32Value))
                    || !Check(controller, "Read32BitFloatTable", controller.Read32BitFloatTable(sTableTag, false, 0, 3, out f32aryTable)))
                    return 1;
                Console.WriteLine(sIntegerTag + " = " + i32Value);
                // The invariant culture keeps the output the same on every locale, for example
                // "1.5, 2.25, -3".
                Console.WriteLine(sTableTag + "[0..2] = " + string.Join(", ", Array.ConvertAll(f32aryTable, f => f.ToString(CultureInfo.InvariantCulture))));
                return 0;
            }
            finally
            {
                // This runs on every return inside the try block and on any exception thrown
                // there, before the using block disposes the controller.
                controller.CloseSession();
            }
        }
    }

    /// <summary>On a failed call, prints its ErrorResponse and the library's logged messages.</summary>
    static bool Check(Controller controller, string sCall, ErrorResponse eResponse)
    {
        if (eResponse == ErrorResponse.Success)
            return true;
        Console.WriteLine(sCall + " failed: " + eResponse);
        string sMessage;
        // Prints each message that PopMessageLogged hands out, until it returns false.
        while (controller.PopMessageLogged(out sMessage))
            Console.WriteLine("  " + sMessage);
        return false;
    }
}
