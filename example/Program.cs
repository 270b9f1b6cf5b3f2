namespace Syrovan.Biztalk.PipComponents.CaseInvertor.Example
{
    using System;
    using System.IO;
    using Microsoft.BizTalk.Component.Interop;
    using Microsoft.BizTalk.Message.Interop;

    // Plays the host's part: loads the component's configuration, runs one message file through
    // Execute and writes the resulting body to standard output.
    public static class Program
    {
        public static void Main(string[] args)
        {
            var component = new CaseInvertor();
            var bag = new PropertyBag();
            if (args.Length > 1)
            {
                object value = args[1];
                bag.Write("Case", ref value);
            }
            ((IPersistPropertyBag)component).Load(bag, 0);

            using (Stream file = File.OpenRead(args[0]))
            {
                var message = new BaseMessage { BodyPart = new BaseMessagePart(file) };
                IBaseMessage result = ((IComponent)component).Execute(new PipelineContext(), message);
                Console.WriteLine(new StreamReader(result.BodyPart.Data).ReadToEnd());
            }
        }
    }
}
