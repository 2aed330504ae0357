// Stand-in for WCF's NetNamedPipeBinding, which Mono can't run as a duplex session.
// Compiled only off Windows, where it replaces the real binding: the same net.pipe://
// address travels over Mono's TCP duplex session transport (loopback port 808).
namespace System.ServiceModel
{
    using System.ServiceModel.Channels;

    internal class NetNamedPipeBinding : CustomBinding
    {
        public NetNamedPipeBinding(NetNamedPipeSecurityMode securityMode)
            : base(new TextMessageEncodingBindingElement(), new PipeOverTcpTransportBindingElement())
        {
        }

        private class PipeOverTcpTransportBindingElement : TcpTransportBindingElement
        {
            public PipeOverTcpTransportBindingElement()
            {
            }

            private PipeOverTcpTransportBindingElement(PipeOverTcpTransportBindingElement other)
                : base(other)
            {
            }

            public override string Scheme
            {
                get { return "net.pipe"; }
            }

            public override BindingElement Clone()
            {
                return new PipeOverTcpTransportBindingElement(this);
            }
        }
    }
}
