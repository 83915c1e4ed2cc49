/*
 * Stand-in for FreshMvvm's built-in IoC container (FreshTinyIoC). An interface is registered to a
 * type (a new object on each Resolve, or one object after AsSingleton) or to an instance; an
 * unregistered class is built directly. Constructors get their parameters resolved the same way,
 * taking the longest constructor whose parameters can all be resolved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FreshTinyIoC
{
  public static class FreshTinyIOCBuiltIn
  {
    public static FreshTinyIoCContainer Current { get; } = new FreshTinyIoCContainer();
  }

  public class FreshTinyIoCContainer
  {
    readonly Dictionary<Type, RegisterOptions> registrations = new Dictionary<Type, RegisterOptions>();

    public RegisterOptions Register<TInterface, TImplementation>() where TInterface : class where TImplementation : class, TInterface
    {
      lock (registrations)
        return registrations[typeof(TInterface)] = new RegisterOptions(this, typeof(TImplementation));
    }

    public RegisterOptions Register<TInterface>(TInterface instance) where TInterface : class
    {
      lock (registrations)
        return registrations[typeof(TInterface)] = new RegisterOptions(this, instance.GetType()) { Instance = instance };
    }

    public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

    public object Resolve(Type type)
    {
      RegisterOptions registration;
      lock (registrations)
        registrations.TryGetValue(type, out registration);
      if (registration != null)
        return registration.GetInstance();
      if (!CanBuild(type, new HashSet<Type>()))
        throw new InvalidOperationException("Cannot resolve " + type.FullName);
      return Build(type);
    }

    internal object Build(Type type)
    {
      var constructor = BestConstructor(type, new HashSet<Type>());
      return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
    }

    bool CanResolve(Type type, HashSet<Type> seen)
    {
      lock (registrations)
        if (registrations.ContainsKey(type))
          return true;
      return CanBuild(type, seen);
    }

    bool CanBuild(Type type, HashSet<Type> seen) =>
      type.IsClass && !type.IsAbstract && type != typeof(string) && seen.Add(type) && BestConstructor(type, seen) != null;

    ConstructorInfo BestConstructor(Type type, HashSet<Type> seen) =>
      type.GetConstructors()
        .OrderByDescending(c => c.GetParameters().Length)
        .FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p.ParameterType, new HashSet<Type>(seen))));
  }

  public class RegisterOptions
  {
    readonly FreshTinyIoCContainer container;
    readonly Type implementation;
    bool singleton;

    internal RegisterOptions(FreshTinyIoCContainer container, Type implementation)
    {
      this.container = container;
      this.implementation = implementation;
    }

    internal object Instance { get; set; }

    public RegisterOptions AsSingleton()
    {
      singleton = true;
      return this;
    }

    internal object GetInstance()
    {
      if (Instance != null)
        return Instance;
      if (!singleton)
        return container.Build(implementation);
      lock (this)
        return Instance = Instance ?? container.Build(implementation);
    }
  }
}
