/*
 * Picks a local port for networking. On macOS it returns a random port from 11111 to 17776
 * unchecked; elsewhere it scans upward from that random start to 65534 for a port absent from the
 * system's active TCP listeners, UDP listeners and TCP connections, returning -1 if none is free.
 */
using System.Collections;
using System.Net;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using UnityEngine;
namespace Solvenex
{
	public class NetworkPortCheck
	{
		public static int GetFirstAvailablePort()
		{
			int startingPoint = 65535;
			int ret = Random.Range(11111, 17777);
			if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
			{
				return ret;
			}
			// PortIsAvailable takes a fresh snapshot of used ports for every candidate, so each
			// step of the scan queries the system again.
			for (int i = ret; i < startingPoint; i++)
			{
				if (PortIsAvailable(i))
				{
					return i;
				}
			}
			return -1;
		}
		private static IList PortIsUsed()
		{
			IPGlobalProperties iPGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
			IPEndPoint[] activeTcpListeners = iPGlobalProperties.GetActiveTcpListeners();
			IPEndPoint[] activeUdpListeners = iPGlobalProperties.GetActiveUdpListeners();
			TcpConnectionInformation[] activeTcpConnections = iPGlobalProperties.GetActiveTcpConnections();
			IList list = new ArrayList();
			foreach (IPEndPoint endPoint in activeTcpListeners)
			{
				list.Add(endPoint.Port);
			}
			foreach (IPEndPoint endPoint in activeUdpListeners)
			{
				list.Add(endPoint.Port);
			}
			foreach (TcpConnectionInformation connection in activeTcpConnections)
			{
				list.Add(connection.LocalEndPoint.Port);
			}
			return list;
		}
		private static bool PortIsAvailable(int port)
		{
			bool isAvailable = true;
			foreach (int item in PortIsUsed())
			{
				if (item == port)
				{
					isAvailable = false;
					break;
				}
			}
			return isAvailable;
		}
	}
}
