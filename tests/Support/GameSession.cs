using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Example;
using GameServer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	// The example host and the server stand-in run in-process, with short draw settings: the start as the player has it.
	public sealed class GameSession : IDisposable
	{
		public readonly StandInServer Server;
		public readonly string PrefsFile = Path.GetTempFileName();
		public readonly StringWriter Log = new StringWriter();
		public GameHost Host { get; private set; }

		public GameSession(Action<ServerSettings> configure = null)
		{
			var settings = new ServerSettings { FirstDrawDelaySeconds = 600, SphereIntervalSeconds = 1, NextDrawDelaySeconds = 600 };
			configure?.Invoke(settings);
			Server = new StandInServer(settings);
			Server.Start();
			File.Delete(PrefsFile);
			Restart();
		}

		// A new start of the game on the same server and preferences file; it waits for the home screen unless told not to.
		public void Restart(bool toHome = true)
		{
			ResetStatics(typeof(ApiManager).Assembly);
			ResetStatics(typeof(AudioCenter).Assembly);
			Debug.output = Log;
			Application.lastOpenedURL = null;
			Application.quitRequested = false;
			Host = new GameHost(Server.Url, PrefsFile, 8f);
			Host.Start();
			if (!toHome) return;
			Assert.True(WaitFor("== HomeScreen"), Screen);
			Assert.True(Host.RunUntil(() => !Screen.Contains("== WelcomeScreen"), 10), Log.ToString());
		}

		public string Screen { get { return GameHost.Screen(); } }

		// Runs the player's actions one after the other and returns what is then on screen.
		public string Do(params string[] actions)
		{
			foreach (string action in actions) Host.Do(action);
			return Screen;
		}

		public bool WaitFor(string text, float seconds = 20) { return Host.RunUntil(() => Screen.Contains(text), seconds); }

		public void Dispose()
		{
			Server.Dispose();
			File.Delete(PrefsFile);
		}

		// Static state of the game and of the library stand-ins back to what a new process has.
		internal static void ResetStatics(Assembly assembly)
		{
			foreach (Type type in assembly.GetTypes())
			{
				if (type.IsGenericTypeDefinition || (type.Namespace ?? string.Empty).StartsWith("UnityEngine")) continue;
				bool readOnly = false;
				foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsLiteral) continue;
					if (!f.IsInitOnly) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
					else if (f.GetValue(null) is IList list) list.Clear();
					else if (f.GetValue(null) is IDictionary dictionary) dictionary.Clear();
					readOnly |= f.IsInitOnly;
				}
				if (readOnly || type.TypeInitializer == null) continue;
				var initializer = new DynamicMethod("Reinitialize", null, Type.EmptyTypes, type.Module, true);
				ILGenerator il = initializer.GetILGenerator();
				il.Emit(OpCodes.Call, type.TypeInitializer);
				il.Emit(OpCodes.Ret);
				((Action)initializer.CreateDelegate(typeof(Action)))();
			}
		}
	}
}
