// A plain stand-in for BizTalk Server, the host that loads pipeline components: the interop
// types the component calls, and the host's side (message, body part, pipeline context with its
// resource tracker, property bag). It is not BizTalk Server.
namespace Microsoft.BizTalk.Message.Interop
{
    using System.IO;

    public interface IBaseMessage
    {
        IBaseMessagePart BodyPart { get; }
    }

    public interface IBaseMessagePart
    {
        Stream Data { get; set; }
        Stream GetOriginalDataStream();
    }

    public class BaseMessage : IBaseMessage
    {
        public IBaseMessagePart BodyPart { get; set; }
    }

    public class BaseMessagePart : IBaseMessagePart
    {
        private readonly Stream _original;

        public BaseMessagePart(Stream data)
        {
            _original = data;
            Data = data;
        }

        public Stream Data { get; set; }

        public Stream GetOriginalDataStream()
        {
            return _original;
        }
    }
}

namespace Microsoft.BizTalk.Component.Interop
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Microsoft.BizTalk.Message.Interop;

    public static class CategoryTypes
    {
        /// <summary>
        /// These category names are plain words in this stub, whereas BizTalk's CategoryTypes
        /// constants are GUID strings that identify component categories.
        /// </summary>
        public const string CATID_PipelineComponent = "PipelineComponent";
        public const string CATID_Any = "Any";
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ComponentCategoryAttribute : Attribute
    {
        public ComponentCategoryAttribute(string category)
        {
        }
    }

    public interface IBaseComponent
    {
        string Description { get; }
        string Name { get; }
        string Version { get; }
    }

    public interface IComponentUI
    {
        IntPtr Icon { get; }
        IEnumerator Validate(object projectSystem);
    }

    public interface IComponent
    {
        IBaseMessage Execute(IPipelineContext pContext, IBaseMessage pInMsg);
    }

    public interface IPropertyBag
    {
        void Read(string propName, out object ptrVar, int errorLog);
        void Write(string propName, ref object ptrVar);
    }

    public interface IPersistPropertyBag
    {
        void GetClassID(out Guid classID);
        void InitNew();
        void Load(IPropertyBag propertyBag, int errorLog);
        void Save(IPropertyBag propertyBag, bool clearDirty, bool saveAllProperties);
    }

    public interface IResourceTracker
    {
        void AddResource(object resource);
    }

    public interface IPipelineContext
    {
        IResourceTracker ResourceTracker { get; }
    }

    // Holds values by name; reading a name it does not hold throws ArgumentException.
    public class PropertyBag : IPropertyBag
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void Read(string propName, out object ptrVar, int errorLog)
        {
            if (!_values.TryGetValue(propName, out ptrVar))
            {
                throw new ArgumentException("No property named " + propName, nameof(propName));
            }
        }

        public void Write(string propName, ref object ptrVar)
        {
            _values[propName] = ptrVar;
        }
    }

    // Keeps the resources that it is given.
    public class ResourceTracker : IResourceTracker
    {
        public List<object> Resources { get; } = new List<object>();

        public void AddResource(object resource)
        {
            // This stub only collects the resources in a list, while BizTalk's tracker disposes
            // the tracked resources when the pipeline is done with the message.
            Resources.Add(resource);
        }
    }

    public class PipelineContext : IPipelineContext
    {
        public IResourceTracker ResourceTracker { get; } = new ResourceTracker();
    }
}
