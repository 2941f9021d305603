/*
 * Stores a serializable target object and method name, and turns them into a typed delegate on
 * demand through System.Delegate.CreateDelegate. A separate list of parameter types is rebuilt
 * through createMethodParamType, which clears the list and then runs the virtual
 * addMethodParamType hook that subclasses fill.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace simpleWWW
{
	[Serializable]
	public class Delegate
	{		
		[SerializeField]
		protected UnityEngine.Object _target;
		[SerializeField]
		protected string _method;
        [SerializeField]
		private List<Type> _parameters = null;

        public UnityEngine.Object target
		{
			set
			{
                _target = value;
			}
		}
		
		public string method
		{
			set
			{
				_method = value;
			}
		}		
		
		/// <summary>
		/// Returns default(T), which is null for delegate types, when either the target or the
		/// method name is unset, so callers null-check before invoking.
		/// </summary>
		public T createDelegate< T >()
		{
			if( _target == null ||
                string.IsNullOrEmpty( _method ) == true )
			{
				return default(T);			
			}
			
			return (T)(object)System.Delegate.CreateDelegate(typeof( T ), _target, _method);
		}
		
		public void setDelegate( UnityEngine.Object targetObject, string methodName )
		{
            this._target = targetObject;
            this._method = methodName;
		}
		
		/* 함수 파라미터 타입 관련 함수 */
		// 작성한 파라미터 타입 정보를 리셋하고 파라미터 타입을 추가함
		public void createMethodParamType()
		{
			// Clearing first keeps repeated calls from appending the same types again.
			clearMethodParamType();
			addMethodParamType();
		}
		// 파라미터 타입 추가
		protected virtual void addMethodParamType()
		{
		}
		// 파라미터 타입 초기화
		public void clearMethodParamType()
		{
			if (this._parameters == null)
			{
				return;
			}
			this._parameters.Clear();
		}
		// 파라미터 타입 추가
		public void addMethodParamType(Type type)
		{
			if (this._parameters == null)
			{
				this._parameters = new List<Type>();
			}
			this._parameters.Add(type);
		}	
	}

}
