/*
 * Tracks view elements of one component type, parenting each under a serialized container when
 * added and detaching it to the scene root when removed.
 */
using System.Collections.Generic;

using _Project.Develop.Runtime.UI.Core;

using UnityEngine;

namespace _Project.Develop.Runtime.UI.CommonViews
{
	public class ElementsListView<TElement> : MonoBehaviour, IView
		where TElement : MonoBehaviour, IView
	{
		[SerializeField] private Transform _parent;
		private List<TElement> _elements = new();

		public IReadOnlyList<TElement> Elements => _elements;

		public void Add(TElement element)
		{
			element.transform.SetParent(_parent);
			_elements.Add(element);
		}

		public void Remove(TElement element)
		{
			element.transform.SetParent(null);
			_elements.Remove(element);
		}
	}

	/// <summary>
	/// Closed generic subclass, because Unity can only attach non-generic component types.
	/// </summary>
	public class IconTextListView : ElementsListView<IconTextView> { }
}
