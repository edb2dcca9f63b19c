using System.CodeDom.Compiler;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace ZenviNia.MellaVex
{
	[DebuggerStepThrough]
	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	public class LanvaRio : ClientBase<IServiceGGServer>, IServiceGGServer
	{
		public LanvaRio()
		{
		}

		public LanvaRio(string endpointConfigurationName)
			: base(endpointConfigurationName)
		{
		}

		public LanvaRio(string endpointConfigurationName, string remoteAddress)
			: base(endpointConfigurationName, remoteAddress)
		{
		}

		public LanvaRio(string endpointConfigurationName, EndpointAddress remoteAddress)
			: base(endpointConfigurationName, remoteAddress)
		{
		}

		public LanvaRio(Binding binding, EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		public string LicenseRequest(string client, string xmlString, string appName, string userName)
		{
			return base.Channel.LicenseRequest(client, xmlString, appName, userName);
		}
	}
}
