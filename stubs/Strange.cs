// Stand-in for the StrangeIoC framework (strange.extensions.*, [Inject]): a context that binds types,
// singletons and values (by name too), injects [Inject] properties, runs commands on signals, gives each
// started view its mediator, and runs a command once at its start.
using System;
using System.Collections.Generic;
using System.Reflection;
using strange.extensions.command.impl;
using strange.extensions.context.api;
using strange.extensions.mediation.impl;
using strange.extensions.signal.impl;
using UnityEngine;

[AttributeUsage(AttributeTargets.Property)]
public class Inject : Attribute
{
	public readonly object name;

	public Inject() { }

	public Inject(object name)
	{
		this.name = name;
	}
}

namespace strange.extensions.context.api
{
	public enum ContextKeys { CONTEXT_VIEW }
}

namespace strange.extensions.signal.impl
{
	public class Signal
	{
		private Action listeners;

		public void AddListener(Action listener) => listeners += listener;

		public void RemoveListener(Action listener) => listeners -= listener;

		public void Dispatch() => listeners?.Invoke();
	}
}

namespace strange.extensions.command.impl
{
	public class Command
	{
		public virtual void Execute() { }
	}
}

namespace strange.extensions.mediation.impl
{
	using strange.extensions.context.impl;

	/// <summary>At its start a view is handed to the context of the nearest ContextView above it.</summary>
	public class View : MonoBehaviour
	{
		private Context context;

		protected virtual void Start()
		{
			for (Transform t = transform; t && context == null; t = t.parent)
			{
				context = t.GetComponent<ContextView>()?.context;
			}
			context?.AddView(this);
		}

		protected virtual void OnDestroy() => context?.RemoveView(this);
	}

	public class Mediator : MonoBehaviour
	{
		public virtual void OnRegister() { }

		public virtual void OnRemove() { }
	}
}

namespace strange.extensions.context.impl
{
	/// <summary>The component on the scene's root GameObject that holds its context.</summary>
	public class ContextView : MonoBehaviour
	{
		public Context context;
	}

	public abstract class Context
	{
		private readonly Dictionary<(Type, object), Func<object>> bindings = new Dictionary<(Type, object), Func<object>>();
		private readonly Dictionary<Type, Type> mediators = new Dictionary<Type, Type>();

		protected Context(ContextView contextView)
		{
			contextView.context = this;
			BindValue(contextView.gameObject, ContextKeys.CONTEXT_VIEW);
		}

		public void Start()
		{
			MapBindings();
			Launch();
		}

		protected abstract void MapBindings();

		/// <summary>Runs once, after the bindings are mapped.</summary>
		protected abstract void Launch();

		public void BindValue<T>(T value, object name = null) => bindings[(typeof(T), name)] = () => value;

		/// <summary>A new TImpl for each injection.</summary>
		public void Bind<T, TImpl>() where TImpl : T => bindings[(typeof(T), null)] = () => Create(typeof(TImpl));

		public void BindSingleton<T, TImpl>() where TImpl : T
		{
			object instance = null;
			bindings[(typeof(T), null)] = () => instance ??= Create(typeof(TImpl));
		}

		/// <summary>The signal is bound as a value; each dispatch runs a new, injected command.</summary>
		public void BindCommand<TSignal, TCommand>() where TSignal : Signal, new() where TCommand : Command
		{
			TSignal signal = new TSignal();
			BindValue(signal);
			signal.AddListener(() => Run(typeof(TCommand)));
		}

		public void BindMediator<TView, TMediator>() where TView : View where TMediator : Mediator => mediators[typeof(TView)] = typeof(TMediator);

		public object Get(Type type, object name = null) =>
			bindings.TryGetValue((type, name), out Func<object> get) ? get() : throw new InvalidOperationException("Nothing is bound to " + type + (name == null ? "" : " named " + name));

		protected void Run<TCommand>() where TCommand : Command => Run(typeof(TCommand));

		private void Run(Type command)
		{
			Debug.Log("Running " + command.Name);
			((Command)Create(command)).Execute();
		}

		private object Create(Type type)
		{
			object instance = Activator.CreateInstance(type);
			Inject(instance, null);
			return instance;
		}

		/// <summary>Sets each [Inject] property; a mediator's property of its view's type gets that view.</summary>
		private void Inject(object target, View view)
		{
			foreach (PropertyInfo property in target.GetType().GetProperties())
			{
				foreach (Inject inject in property.GetCustomAttributes<Inject>())
				{
					property.SetValue(target, view != null && property.PropertyType.IsInstanceOfType(view) ? view : Get(property.PropertyType, inject.name));
				}
			}
		}

		internal void AddView(View view)
		{
			Inject(view, null);
			if (mediators.TryGetValue(view.GetType(), out Type type))
			{
				Mediator mediator = (Mediator)view.gameObject.Add((Component)Activator.CreateInstance(type));
				Inject(mediator, view);
				mediator.OnRegister();
			}
		}

		internal void RemoveView(View view) => view.GetComponent<Mediator>()?.OnRemove();
	}
}
