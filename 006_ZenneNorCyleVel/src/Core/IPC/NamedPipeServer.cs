/*
 * Runs a pool of asynchronous named pipe listeners. Each listener accepts one client, reads a
 * length-prefixed Unicode message, turns it into a command object by reflection and writes back a
 * NUL-terminated Unicode answer. Start queues the listeners. ProcessPipeStream, the callback for
 * each one, first queues a replacement, then splits the message into name, constructor arguments
 * and parameters. CreateCommand finds a matching AbstractIPCCommand subclass and instantiates it.
 * One lock serialises the handling of all connections, so requests are processed one at a time.
 */
using ZenneNor.CyleVel.Core.IPC.Commands;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Text;

namespace ZenneNor.CyleVel.Core.IPC
{
  internal class NamedPipeServer
  {
    /// <summary>
    /// Command parts are split on CommandPartSeparator, and both constructor arguments and
    /// parameters on ParameterSeparator. These are control characters rather than printable ones.
    /// </summary>
    public static readonly char CommandSeparator = (char) 28;
    public static readonly char CommandPartSeparator = (char) 30;
    public static readonly char ParameterSeparator = (char) 31;
    public static readonly char DirectorySeparator = '|';
    /// <summary>
    /// Serves both as the pipe's in and out buffer size and as the chunk size when reading a
    /// message.
    /// </summary>
    private const int SendBufferSize = 350;
    private const string pipeName = "CyleVel";
    private const int InitialPipeCount = 1000;
    private readonly object locker = new object();

    public void Start()
    {
      for (int index = 0; index < 999; ++index)
        this.CreateConnection();
    }

    private void CreateConnection()
    {
      // The stream is passed as the async state so the callback can recover it.
      NamedPipeServerStream pipeStream = this.CreatePipeStream();
      pipeStream.BeginWaitForConnection(new AsyncCallback(this.ProcessPipeStream), pipeStream);
    }

    private NamedPipeServerStream CreatePipeStream()
    {
#pragma warning disable CA1416 // Validate platform compatibility: "System.IO.pipes.PipeAccessRule.PipeAccessRule(System.Security.Principal.IdentityReference identity, System.IO.Pipes.PipeAccessRights rights, System.Security.AccessControl.AccessControlType type)" is unsupported on: 'macOS'
      PipeSecurity pipeSecurity = new PipeSecurity();
      // Built-in Users get read/write so other local accounts can connect, while only the identity
      // running the server gets full control.
      SecurityIdentifier identifier = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
      pipeSecurity.AddAccessRule(new PipeAccessRule(identifier, PipeAccessRights.ReadWrite, System.Security.AccessControl.AccessControlType.Allow));
      using WindowsIdentity currentUser = WindowsIdentity.GetCurrent();
      pipeSecurity.AddAccessRule(new PipeAccessRule(currentUser.User, PipeAccessRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
#pragma warning restore CA1416 // Validate platform compatibility
#pragma warning disable CA1416
      // -1 allows the maximum number of instances, so every pooled listener can share the same
      // name. Message mode lets the reader rely on IsMessageComplete.
      return new NamedPipeServerStream(NamedPipeServer.pipeName, PipeDirection.InOut, -1, PipeTransmissionMode.Message, PipeOptions.WriteThrough | PipeOptions.Asynchronous, NamedPipeServer.SendBufferSize, NamedPipeServer.SendBufferSize, pipeSecurity);
#pragma warning restore CA1416
    }

    private AbstractIPCCommand CreateCommand(string name, object[] constructorArguments)
    {
      // Type.GetType with a bare type name looks in the calling assembly and the core library.
      // Null means the base type could not be reached there.
      Type commandBaseType = Type.GetType("ZenneNor.CyleVel.Core.IPC.Commands.AbstractIPCCommand");
      if (commandBaseType == null)
        throw new TypeAccessException("AbstractIPCCommand was not found in the executing assembly.");
      Assembly executingAssembly = Assembly.GetExecutingAssembly();
      try
      {
        // Matching uses the simple type name only, so the first subclass found wins. A null
        // constructorArguments selects the parameterless constructor. Otherwise the string array
        // must fit a constructor's parameters.
        Type commandType = executingAssembly.GetTypes().Where(type => type.IsSubclassOf(commandBaseType) && type.Name == name).FirstOrDefault();
        if (commandType != null)
          return (AbstractIPCCommand) Activator.CreateInstance(commandType, constructorArguments);
      }
      catch (ReflectionTypeLoadException ex)
      {
        foreach (Exception loaderException in ex.LoaderExceptions)
        {
          Logger.Error("LoadException: {0}", loaderException.Message);
          Logger.Verbose(loaderException.StackTrace);
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex);
      }
      // Null on any failure; the caller then answers "Unknown command".
      return null;
    }

    private void ProcessPipeStream(IAsyncResult iar)
    {
      NamedPipeServerStream namedPipeServerStream = null;
      try
      {
        lock (locker)
        {
#pragma warning disable CA1416 // Validate platform compatibility
          namedPipeServerStream = (NamedPipeServerStream) iar.AsyncState;
          namedPipeServerStream.EndWaitForConnection(iar);
          // A replacement listener is queued before this request is read, so the pool does not
          // shrink while this one is busy.
          this.CreateConnection();
          byte[] buffer = new byte[8];
          // The first 8 bytes carry the message length as four UTF-16 digit characters. For
          // example, the bytes for "0042" give 42.
          namedPipeServerStream.Read(buffer, 0, 8);
          int messageLength = Convert.ToInt32(Encoding.Unicode.GetString(buffer));
          byte[] messageBytes;
          using (MemoryStream received = new MemoryStream())
          {
            byte[] chunk = new byte[NamedPipeServer.SendBufferSize];
            int read;
            do
            {
              // Reads at most the bytes still missing. With a length of 700, this takes two
              // 350-byte reads before the loop ends.
              read = namedPipeServerStream.Read(chunk, 0, Math.Min(chunk.Length, messageLength - (int) received.Length));
              received.Write(chunk, 0, read);
            }
            while (read > 0 && received.Length < messageLength && !namedPipeServerStream.IsMessageComplete);
            messageBytes = received.ToArray();
          }
          // new char[1] holds a single NUL, so trailing NUL characters added by the sender are
          // removed.
          string message = Encoding.Unicode.GetString(messageBytes).TrimEnd(new char[1]).TrimEnd(new char[1]);
          string name = null;
          string parameterText = null;
          string constructorArgumentText = null;
          // Without a part separator the name stays null and the answer is "Empty command string".
          if (message.Contains<char>(NamedPipeServer.CommandPartSeparator))
          {
            // Expected layout is name, constructor arguments and parameters, in that order.
            string[] commandParts = message.Split(NamedPipeServer.CommandPartSeparator);
            name = commandParts[0];
            constructorArgumentText = commandParts[1];
            parameterText = commandParts[2];
          }
          // Empty sections become null rather than an array holding one empty string.
          object[] constructorArguments = !string.IsNullOrEmpty(constructorArgumentText) ? constructorArgumentText.Split(NamedPipeServer.ParameterSeparator) : null;
          string[] parameters = !string.IsNullOrEmpty(parameterText) ? parameterText.Split(NamedPipeServer.ParameterSeparator) : null;
          string answer = "Empty command string";
          bool success = false;
          if (!string.IsNullOrEmpty(name))
          {
            answer = "Unknown command";
            AbstractIPCCommand command = this.CreateCommand(name, constructorArguments);
            if (command != null)
            {
              try
              {
                // If Execute throws, the answer remains "Unknown command" and the error is logged.
                answer = command.Execute(parameters);
              }
              catch (Exception ex)
              {
                Logger.Error("Error executing IPC command {0}:", command.GetType().FullName);
                Logger.Error(ex.Message);
                Logger.Verbose(ex.StackTrace);
              }
              success = true;
            }
          }
          // The answer is NUL-terminated UTF-16. WaitForPipeDrain blocks until the client has read
          // it, and only then is the stream closed.
          string s = answer + "\0";
          byte[] bytes = Encoding.Unicode.GetBytes(s);
          namedPipeServerStream.Write(bytes, 0, bytes.Length);
          namedPipeServerStream.Flush();
          namedPipeServerStream.WaitForPipeDrain();
          namedPipeServerStream.Close();
          // Cleared so the outer catch does not close the stream a second time.
          namedPipeServerStream = null;
          if (!success)
          {
            Logger.Error(string.Format("Failed to execute IPC command \"{0}\" with parameter \"{1}\" resulting in answer \"{2}\"", name, parameterText, s));
#pragma warning restore CA1416 // Validate platform compatibility
          }
        }
      }
      catch (Exception ex)
      {
        // On failure the stream is closed here, and the lock has already been released as the
        // exception left it.
        if (namedPipeServerStream != null)
          namedPipeServerStream.Close();
        Logger.Error("Error ProcessPipeStream: {0}", ex.Message);
        Logger.Verbose(ex.StackTrace);
      }
    }
  }
}
