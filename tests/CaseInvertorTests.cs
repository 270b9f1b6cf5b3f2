/*
 * Tests for CaseInvertor that run it against the stub host types. Loaded builds a component from a
 * property bag that may hold a Case value, Message wraps a UTF-8 string in a body part, and Body
 * reads the body stream back. The tests check that text and attribute values change case while
 * names, namespace URIs and the &amp; escape stay as they are. They also check that the new body
 * stream is registered with the resource tracker, that messages without a body stream pass
 * through, the default of Lower and the saved value, and the identity shown to the designer.
 */
namespace Syrovan.Biztalk.PipComponents.CaseInvertor.Tests
{
    using System;
    using System.IO;
    using System.Text;
    using Microsoft.BizTalk.Component.Interop;
    using Microsoft.BizTalk.Message.Interop;
    using Xunit;

    public class CaseInvertorTests
    {
        private const string Document = "<ns0:Order xmlns:ns0='http://x/Order'><Item Code='aB'>Héllo &amp; Co</Item></ns0:Order>";

        /// <summary>
        /// A null caseValue leaves the bag without any Case entry, so the stub's Read throws
        /// ArgumentException for that name; LoadFallsBackToLowerAndSaveWritesCaseBack expects Lower
        /// in that case.
        /// </summary>
        private static CaseInvertor Loaded(object caseValue)
        {
            var component = new CaseInvertor();
            var bag = new PropertyBag();
            if (caseValue != null)
            {
                bag.Write("Case", ref caseValue);
            }
            ((IPersistPropertyBag)component).Load(bag, 0);
            return component;
        }

        private static BaseMessage Message(string document = Document)
        {
            // Encoding.UTF8.GetBytes writes no byte-order mark, and é in the default document
            // takes two bytes.
            return new BaseMessage { BodyPart = new BaseMessagePart(new MemoryStream(Encoding.UTF8.GetBytes(document))) };
        }

        private static string Body(IBaseMessage message)
        {
            // Reads Data from its current position to the end, with StreamReader's default UTF-8
            // decoding.
            return new StreamReader(message.BodyPart.Data).ReadToEnd();
        }

        [Fact]
        public void ExecuteLowerCasesTextAndTracksNewStream()
        {
            var context = new PipelineContext();
            var message = Message();

            IBaseMessage result = ((IComponent)Loaded("lower")).Execute(context, message);

            // Execute is expected to change and return the same message object, not a new one.
            Assert.Same(message, result);
            // Code='aB' becomes "ab" and Héllo becomes héllo, while &amp; stays escaped and the
            // element names and namespace keep their case.
            Assert.Equal("<ns0:Order  xmlns:ns0='http://x/Order'><Item Code=\"ab\">héllo &amp; co</Item></ns0:Order>", Body(result));
            // Exactly one resource is tracked, and it is the very stream that now sits in Data.
            Assert.Equal(new object[] { result.BodyPart.Data }, ((ResourceTracker)context.ResourceTracker).Resources);
        }

        [Fact]
        public void ExecuteUpperCasesForAnyOtherValue()
        {
            var message = Message();

            ((IComponent)Loaded("Upper")).Execute(new PipelineContext(), message);

            Assert.Equal("<ns0:Order  xmlns:ns0='http://x/Order'><Item Code=\"AB\">HÉLLO &amp; CO</Item></ns0:Order>", Body(message));

            // A default namespace with no prefix: the expected output gives Item its own
            // xmlns="urn:o" and leaves the URI in lower case while x becomes X.
            var unprefixed = Message("<Order xmlns='urn:o'><Item>x</Item></Order>");
            ((IComponent)Loaded("Upper")).Execute(new PipelineContext(), unprefixed);
            Assert.Equal("<Order  xmlns='urn:o'><Item xmlns=\"urn:o\">X</Item></Order>", Body(unprefixed));
        }

        [Fact]
        public void ExecutePassesMessageWithoutBodyOrStreamUnchanged()
        {
            var context = new PipelineContext();
            var withoutBody = new BaseMessage();
            // The stub part stores the null as both its Data and its original stream.
            var withoutStream = new BaseMessage { BodyPart = new BaseMessagePart(null) };

            Assert.Same(withoutBody, ((IComponent)Loaded(null)).Execute(context, withoutBody));
            Assert.Same(withoutStream, ((IComponent)Loaded(null)).Execute(context, withoutStream));
            Assert.Null(withoutStream.BodyPart.Data);
            // Neither message adds anything to the tracker.
            Assert.Empty(((ResourceTracker)context.ResourceTracker).Resources);
        }

        [Fact]
        public void EventLogThatCannotBeWrittenFailsNeitherLoadNorExecute()
        {
            // The old value is kept so that the finally block can restore it for the other tests.
            string logType = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
            // Mono's EventLog picks its store from this variable, and a local store under
            // /dev/null cannot be created, so any event log write fails.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:/dev/null/log");
            try
            {
                var message = Message();
                ((IComponent)Loaded(null)).Execute(new PipelineContext(), message);
                // With no Case in the bag the default still lowers the text: aB becomes ab.
                Assert.StartsWith("<ns0:Order  xmlns:ns0='http://x/Order'><Item Code=\"ab\">", Body(message));
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", logType);
            }
        }

        [Fact]
        public void LoadFallsBackToLowerAndSaveWritesCaseBack()
        {
            Assert.Equal("Lower", Loaded(null).Case);

            var saved = new PropertyBag();
            ((IPersistPropertyBag)Loaded("Upper")).Save(saved, true, true);
            object value;
            saved.Read("Case", out value, 0);
            Assert.Equal("Upper", value);
        }

        [Fact]
        public void ShowsItselfToThePipelineDesigner()
        {
            IBaseComponent component = new CaseInvertor();
            Guid classId;
            ((IPersistPropertyBag)component).GetClassID(out classId);

            Assert.Equal("Case Invertor", component.Name);
            Assert.Equal("1.0.0.1", component.Version);
            Assert.Equal("Pipeline component for inverting case.", component.Description);
            // The class id is fixed, so a changed GUID fails this test.
            Assert.Equal(new Guid("020DEC61-7398-419b-A01F-552FF5411951"), classId);
        }
    }
}
