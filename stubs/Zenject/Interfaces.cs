// Stand-in for Zenject's [Inject] attribute and the IInitializable and IFactory<T> interfaces.
using System;

namespace Zenject
{
    /// <summary>Marks a field, property, method or constructor parameter that the container fills.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Parameter)]
    public class InjectAttribute : Attribute
    {
        /// <summary>Picks the binding made with the same WithId.</summary>
        public object Id { get; set; }
    }

    /// <summary>Initialize() is called once after the container is built (bindings with IInitializable as a contract).</summary>
    public interface IInitializable
    {
        void Initialize();
    }

    /// <summary>A factory that FromFactory&lt;TFactory&gt;() uses; the container creates and injects it.</summary>
    public interface IFactory<TValue>
    {
        TValue Create();
    }
}
