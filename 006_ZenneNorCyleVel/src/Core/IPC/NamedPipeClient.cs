/*
 * Sends one command string to a local named pipe server without waiting for a reply.
 */
using ZenneNor.CyleVel.Core.IPC.Commands;
using System;
using System.IO.Pipes;
using System.Security.Principal;
using System.Threading.Tasks;

namespace ZenneNor.CyleVel.Core.IPC
{
  public static class NamedPipeClient
  {
    private static string pipeName = "CyleVelServer";

    /// <summary>
    /// async void means callers cannot await the send or see its failures. A connect timeout after
    /// 5000 ms and any write error are only logged.
    /// </summary>
    public static async void SendCommand(string command)
    {
      NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", NamedPipeClient.pipeName, PipeDirection.InOut, PipeOptions.None, TokenImpersonationLevel.Impersonation);
      try
      {
        await Task.Run(() => pipeClient.Connect(5000));
        new StreamString(pipeClient).WriteString(command, pipeClient);
        pipeClient.Close();
      }
      catch (Exception ex)
      {
        Logger.Error("Error creating pipe: " + ex.Message);
        Logger.Verbose(ex.StackTrace);
      }
      finally
      {
        pipeClient.Dispose();
      }
    }
  }
}
