/*
 * Holds two component helpers. One returns an existing component of a type or adds one; the other
 * lists components below an object, optionally leaving out the object's own.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VoxelBusters.Utility
{
    public static class ComponentExtensions
    {
        #region Static methods

        /// <summary>
        /// Adds a component only when GetComponent finds none, so repeated calls return the same
        /// instance.
        /// </summary>
        public static T AddComponentIfDoesntExist<T>(this GameObject _gameObject) where T : Component
        {
			var _component      = _gameObject.GetComponent<T>();

            if (_component == null)
                _component      = _gameObject.AddComponent<T>();

            return _component;
        }

        public static T[] GetComponentsInChildren<T>(this Component _component, bool _includeParent, bool _includeInactive) where T : Component
        {
            var _allComponents      = _component.GetComponentsInChildren<T>(_includeInactive);

            if (_includeParent)
                return _allComponents;

            var _allChildrenComponents = new List<T>();
            // Filters by transform, so every matching component on the caller's own object is
            // dropped. The order of the rest is kept.
            foreach (var _eachComponent in _allComponents)
            {
                if (_eachComponent.transform != _component.transform)
                    _allChildrenComponents.Add(_eachComponent);
            }

            return _allChildrenComponents.ToArray();
        }
        #endregion
    }
}
