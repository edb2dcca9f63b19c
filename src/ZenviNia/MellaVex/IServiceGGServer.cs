namespace ZenviNia.MellaVex
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContract(ConfigurationName = "MellaVex.IServiceGGServer")]
    public interface IServiceGGServer
    {
        [System.ServiceModel.OperationContract(Action = "http://tempuri.org/IServiceGGServer/LicenseRequest", ReplyAction = "http://tempuri.org/IServiceGGServer/LicenseRequestResponse")]
        string LicenseRequest(string client, string xmlString, string appName, string userName);
    }
}
