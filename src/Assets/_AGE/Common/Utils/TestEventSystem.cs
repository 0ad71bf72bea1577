/*
 * A custom Unity event-system handler interface that declares mouse-over and mouse-leaving
 * callbacks.
 */
using UnityEngine;

using TestEventSystem;
using UnityEngine.EventSystems;

namespace TestEventSystem
{
	public interface IMyMouseOver : IEventSystemHandler
	{
		void MouseOver();
		void MouseLeaving();
		
	}
}
