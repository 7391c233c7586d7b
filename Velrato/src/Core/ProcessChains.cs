/*
 * Runs an object through an ordered chain of steps. Each step first says whether it can take the
 * current value, and the value it returns is what later steps see. ProcessStep and
 * ProcessStepConverter adapt typed steps to the untyped interface.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Markup;
using Velrato.ProcessChains.Interfaces;

namespace Velrato.ProcessChains.Interfaces
{
    public interface IProcessStep
    {
        bool CanProcess(object toProcess);

        object Process(object toProcess);
    }

    public interface IProcessChainExecutorService
    {
        /// <summary>
        /// Passes the object through every step that can process it, in order, and returns the
        /// result.
        /// </summary>
        T Process<T>(object toProcess);
    }

    /// <summary>
    /// Fills the ServiceRequest properties of every step of the registered process chains.
    /// </summary>
    [Serializable]
    public class ResolveProcessChainDependenciesRequest : Velrato.Core.Interfaces.IRequest
    {
    }
}

namespace Velrato.ProcessChains
{
    /// <summary>
    /// With the content property set, steps written as element content in XAML are added to Steps
    /// in their written order.
    /// </summary>
    [ContentProperty("Steps")]
    public class ProcessChainExecutorService : Velrato.Services.Interfaces.Service, IProcessChainExecutorService
    {
        public ProcessChainExecutorService()
        {
            Steps = new ObservableCollection<IProcessStep>();
        }

        public ObservableCollection<IProcessStep> Steps { get; set; }

        public T Process<T>(object toProcess)
        {
            foreach (var step in Steps)
            {
                // CanProcess is asked against the current value, so a converter step can make
                // later steps apply or stop applying. Example: a step turning an A into a B skips
                // every later step that takes only A.
                if (step.CanProcess(toProcess))
                {
                    toProcess = step.Process(toProcess);
                }
            }
            // The cast throws InvalidCastException when the final value is not a T.
            return (T)toProcess;
        }
    }
}

namespace Utils
{
    public class ProcessStep<T> : IProcessStep
    {
        public virtual bool CanProcess(T toProcess)
        {
            return toProcess != null;
        }

        protected virtual T OnProcess(T toProcess)
        {
            return toProcess;
        }

        bool IProcessStep.CanProcess(object toProcess)
        {
            // The is test fails for null and for other types, so the chain skips such values
            // instead of failing in the cast.
            return toProcess is T && CanProcess((T)toProcess);
        }

        object IProcessStep.Process(object toProcess)
        {
            return OnProcess((T)toProcess);
        }
    }

    public abstract class ProcessStepConverter<TIn, TOut> : IProcessStep
    {
        public virtual bool CanProcess(TIn toProcess)
        {
            return toProcess != null;
        }

        protected abstract TOut Convert(TIn toProcess);

        bool IProcessStep.CanProcess(object toProcess)
        {
            return toProcess is TIn && CanProcess((TIn)toProcess);
        }

        object IProcessStep.Process(object toProcess)
        {
            return Convert((TIn)toProcess);
        }
    }
}
