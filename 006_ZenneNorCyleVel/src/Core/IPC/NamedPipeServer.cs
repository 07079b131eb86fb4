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
    public static readonly char CommandSeparator = (char) 28;
    public static readonly char CommandPartSeparator = (char) 30;
    public static readonly char ParameterSeparator = (char) 31;
    public static readonly char DirectorySeparator = '|';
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
      NamedPipeServerStream pipeStream = this.CreatePipeStream();
      pipeStream.BeginWaitForConnection(new AsyncCallback(this.ProcessPipeStream), (object) pipeStream);
    }

    private NamedPipeServerStream CreatePipeStream()
    {
#pragma warning disable CA1416 // Validate platform compatibility: "System.IO.pipes.PipeAccessRule.PipeAccessRule(System.Security.Principal.IdentityReference identity, System.IO.Pipes.PipeAccessRights rights, System.Security.AccessControl.AccessControlType type)" is unsupported on: 'macOS'
      PipeSecurity pipeSecurity = new PipeSecurity();
      SecurityIdentifier identifier = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, (SecurityIdentifier) null);
      pipeSecurity.AddAccessRule(new PipeAccessRule((IdentityReference) identifier, PipeAccessRights.ReadWrite, System.Security.AccessControl.AccessControlType.Allow));
      using WindowsIdentity currentUser = WindowsIdentity.GetCurrent();
      pipeSecurity.AddAccessRule(new PipeAccessRule((IdentityReference) currentUser.User, PipeAccessRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
#pragma warning restore CA1416 // Validate platform compatibility
#pragma warning disable CA1416
      return new NamedPipeServerStream("CyleVel", PipeDirection.InOut, -1, PipeTransmissionMode.Message, PipeOptions.WriteThrough | PipeOptions.Asynchronous, 350, 350, pipeSecurity);
#pragma warning restore CA1416
    }

    private AbstractIPCCommand CreateCommand(string name, object[] constructorArguments)
    {
      Type type1 = Type.GetType("ZenneNor.CyleVel.Core.IPC.Commands.AbstractIPCCommand");
      if ((object) type1 == null)
        throw new TypeAccessException("AbstractIPCCommand was not found in the executing assembly.");
      Assembly executingAssembly = Assembly.GetExecutingAssembly();
      try
      {
        Type type2 = ((IEnumerable<Type>) executingAssembly.GetTypes()).Where<Type>((Func<Type, bool>) (type => type.IsSubclassOf(type1) && type.Name == name)).FirstOrDefault<Type>();
        if ((object) type2 != (object) (Type) null)
          return (AbstractIPCCommand) Activator.CreateInstance(type2, constructorArguments);
      }
      catch (ReflectionTypeLoadException ex)
      {
        foreach (Exception loaderException in ex.LoaderExceptions)
        {
          Logger.Error("LoadException: {0}", (object) loaderException.Message);
          Logger.Verbose(loaderException.StackTrace);
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine((object) ex);
      }
      return (AbstractIPCCommand) null;
    }

    private void ProcessPipeStream(IAsyncResult iar)
    {
      NamedPipeServerStream namedPipeServerStream = (NamedPipeServerStream) null;
      try
      {
        lock (locker)
        {
#pragma warning disable CA1416 // Validate platform compatibility
          namedPipeServerStream = (NamedPipeServerStream) iar.AsyncState;
          namedPipeServerStream.EndWaitForConnection(iar);
          this.CreateConnection();
          byte[] buffer = new byte[8];
          namedPipeServerStream.Read(buffer, 0, 8);
          int int32 = Convert.ToInt32(Encoding.Unicode.GetString(buffer));
          byte[] numArray;
          using (MemoryStream received = new MemoryStream())
          {
            byte[] chunk = new byte[NamedPipeServer.SendBufferSize];
            int read;
            do
            {
              read = namedPipeServerStream.Read(chunk, 0, Math.Min(chunk.Length, int32 - (int) received.Length));
              received.Write(chunk, 0, read);
            }
            while (read > 0 && received.Length < (long) int32 && !namedPipeServerStream.IsMessageComplete);
            numArray = received.ToArray();
          }
          string str1 = Encoding.Unicode.GetString(numArray).TrimEnd(new char[1]).TrimEnd(new char[1]);
          string name = (string) null;
          string str2 = (string) null;
          string str3 = (string) null;
          if (str1.Contains<char>(NamedPipeServer.CommandPartSeparator))
          {
            string[] strArray = str1.Split(NamedPipeServer.CommandPartSeparator);
            name = strArray[0];
            str3 = strArray[1];
            str2 = strArray[2];
          }
          object[] objArray = !string.IsNullOrEmpty(str3) ? str3.Split(NamedPipeServer.ParameterSeparator) : (object[]) null;
          string[] strArray1 = !string.IsNullOrEmpty(str2) ? str2.Split(NamedPipeServer.ParameterSeparator) : (string[]) null;
          string str4 = "Empty command string";
          bool success = false;
          if (!string.IsNullOrEmpty(name))
          {
            str4 = "Unknown command";
            AbstractIPCCommand command = this.CreateCommand(name, objArray);
            if (command != null)
            {
              try
              {
                str4 = command.Execute(strArray1);
              }
              catch (Exception ex)
              {
                Logger.Error("Error executing IPC command {0}:", (object) command.GetType().FullName);
                Logger.Error(ex.Message);
                Logger.Verbose(ex.StackTrace);
              }
              success = true;
            }
          }
          string s = str4 + "\0";
          byte[] bytes = Encoding.Unicode.GetBytes(s);
          namedPipeServerStream.Write(bytes, 0, bytes.Length);
          namedPipeServerStream.Flush();
          namedPipeServerStream.WaitForPipeDrain();
          namedPipeServerStream.Close();
          namedPipeServerStream = (NamedPipeServerStream) null;
          if (!success)
          {
            Logger.Error(string.Format("Failed to execute IPC command \"{0}\" with parameter \"{1}\" resulting in answer \"{2}\"", (object) name, (object) str2, (object) s));
#pragma warning restore CA1416 // Validate platform compatibility
          }
        }
      }
      catch (Exception ex)
      {
        if (namedPipeServerStream != null)
          namedPipeServerStream.Close();
        Logger.Error("Error ProcessPipeStream: {0}", (object) ex.Message);
        Logger.Verbose(ex.StackTrace);
      }
    }
  }
}
