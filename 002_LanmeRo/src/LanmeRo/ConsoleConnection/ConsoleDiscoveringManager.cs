using System;
using System.Collections.Generic;
using LanmeRo.Models;
using LanmeRo.Network;
using UnityEngine;

namespace LanmeRo.ConsoleConnection
{
	/// <summary>
	/// Runs the discovery agents of every console family at once, pumps them each frame while
	/// discovering, and reports once all of them have completed, with each console found once.
	/// </summary>
	public class ConsoleDiscoveringManager : MonoBehaviour
	{
		public delegate void DiscoveryCompletedHandler(List<ConsoleServer> consoles);
		public event DiscoveryCompletedHandler OnCompleted;

		private List<ConsoleDiscoveryAgent> _agents;

		/// <summary>
		/// The agents that have not completed yet; empty when no discovery is running.
		/// </summary>
		private List<ConsoleDiscoveryAgent> _pendingAgents = new List<ConsoleDiscoveryAgent>();

		private void Start()
		{
			// Built in Start, once the SmartGlass ApplicationContext has set its platform impl in
			// Awake. The order is the merge's priority: the game's own answer carries the protocol
			// and the console name.
			_agents = new List<ConsoleDiscoveryAgent>
			{
				new ConsoleDiscoveryAgentCustomJD(),
				new Network.SmartGlass.ConsoleDiscoveryAgent(),
				Network.Sony.DiscoveryAgentFactory.BuildPlatformAgent()
			};

			foreach (var agent in _agents)
			{
				agent.OnCompleted += OnAgentCompleted;
			}
		}

		private void OnDestroy()
		{
			foreach (var agent in _agents)
			{
				agent.OnCompleted -= OnAgentCompleted;
				agent.Dispose();
			}
		}

		private void Update()
		{
			// Agents raise their events from Update only, so they are pumped while discovering and
			// left alone otherwise.
			if (_pendingAgents.Count == 0)
				return;

			foreach (var agent in _agents)
			{
				agent.Update();
			}
		}

		public void Discover()
		{
			// Marked pending before Discover, since an agent may complete inside its Discover.
			_pendingAgents = new List<ConsoleDiscoveryAgent>(_agents);

			foreach (var agent in _agents)
			{
				agent.Discover();
			}
		}

		private void OnAgentCompleted(object sender, EventArgs args)
		{
			// Completions outside a discovery, or repeated ones, are ignored.
			if (!_pendingAgents.Remove((ConsoleDiscoveryAgent)sender) || _pendingAgents.Count > 0)
				return;

			var consoles = MergeConsoles(_agents.ConvertAll(agent => agent.Consoles));
			Debug.Log("ConsoleDiscoveringManager: discovery completed, " + consoles.Count + " console(s) found.");

			if (OnCompleted != null)
			{
				OnCompleted(consoles);
			}
		}

		/// <summary>
		/// Joins the agents' lists in order, keeping the first entry for each IP.
		/// </summary>
		internal static List<ConsoleServer> MergeConsoles(List<List<ConsoleServer>> found)
		{
			var consoles = new List<ConsoleServer>();

			foreach (var list in found)
			{
				foreach (var console in list)
				{
					if (!consoles.Exists(known => known.IP == console.IP))
					{
						consoles.Add(console);
					}
				}
			}

			return consoles;
		}
	}
}
