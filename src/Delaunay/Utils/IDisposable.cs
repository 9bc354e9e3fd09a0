/*
 * Dispose-only interface, a type distinct from System.IDisposable despite the name.
 */
using UnityEngine;
using System;

namespace Delaunay.Utils
{
	public interface IDisposable
	{
		void Dispose();
	}
}
