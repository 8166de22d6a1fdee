// Stand-in for Zenject's fluent binders (ConcreteIdBinderGeneric and friends): one binding record that
// Bind/To/From*/WithId/AsSingle/NonLazy fill in.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    internal enum BindingKind { New, Instance, Factory, Resolve, Prefab }

    /// <summary>One binding: the contracts it answers, and how it makes its value.</summary>
    internal sealed class Binding
    {
        public readonly List<Type> Contracts = new List<Type>();
        public object Id;
        public Type Concrete;
        public BindingKind Kind = BindingKind.New;
        public object Instance;
        /// <summary>The factory type or the prefab: with Concrete, what identifies an AsSingle instance.</summary>
        public object Source;
        public Func<DiContainer, object> Create;
        public bool Single, NonLazy;

        public Binding(Type contract)
        {
            Contracts.Add(contract);
            Concrete = contract;
        }
    }

    public class FromBinderGeneric<TContract>
    {
        internal readonly Binding binding;

        internal FromBinderGeneric(Binding binding) { this.binding = binding; }

        public FromBinderGeneric<TContract> FromInstance(TContract instance)
        {
            binding.Kind = BindingKind.Instance;
            binding.Instance = instance;
            return this;
        }

        /// <summary>The value is what a TFactory (created and injected by the container) Create()s.</summary>
        public FromBinderGeneric<TContract> FromFactory<TFactory>() where TFactory : IFactory<TContract>
        {
            binding.Kind = BindingKind.Factory;
            binding.Source = typeof(TFactory);
            binding.Create = container => ((TFactory)container.Instantiate(typeof(TFactory), null)).Create();
            return this;
        }

        /// <summary>The value is whatever the container resolves for the concrete type.</summary>
        public FromBinderGeneric<TContract> FromResolve()
        {
            binding.Kind = BindingKind.Resolve;
            return this;
        }

        /// <summary>The value is the component of a copy of the prefab made (and injected) by the container.</summary>
        public FromBinderGeneric<TContract> FromComponentInNewPrefab(Object prefab)
        {
            binding.Kind = BindingKind.Prefab;
            binding.Source = prefab;
            return this;
        }

        /// <summary>One instance per concrete type (and factory or prefab) in the container, shared by every binding to it.</summary>
        public FromBinderGeneric<TContract> AsSingle()
        {
            binding.Single = true;
            return this;
        }

        /// <summary>Resolved when the container is built rather than on first use.</summary>
        public FromBinderGeneric<TContract> NonLazy()
        {
            binding.NonLazy = true;
            return this;
        }
    }

    public class ConcreteIdBinderGeneric<TContract> : FromBinderGeneric<TContract>
    {
        internal ConcreteIdBinderGeneric(Binding binding) : base(binding) { }

        public ConcreteIdBinderGeneric<TContract> WithId(object id)
        {
            binding.Id = id;
            return this;
        }

        public FromBinderGeneric<TConcrete> To<TConcrete>() where TConcrete : TContract
        {
            binding.Concrete = typeof(TConcrete);
            return new FromBinderGeneric<TConcrete>(binding);
        }
    }
}
