/*
 * Builds the HTTPS web host that serves the plugin API on the loopback interface, using the
 * store's SSL host certificate and the Startup class. Host creation fails early with an exception
 * when the certificate is missing or its private key cannot be opened.
 */
using System;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Https;
using Evvovik.Melretra.SidexisPlugin.Cryptography;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Kestrel
{
  public class WebHostProvider
  {
    public static IWebHost CreateWebHost(int port = 43810)
    {
      var certStore = SidexisApiCertificateStore.GetInstance();

      var certificate = certStore.GetSslHostCertificate();

      if (certificate == null)
      {
        throw new Exception("SSL Host certificate not found!");
      }

      // Loads and disposes the private key so an inaccessible key fails here rather than during
      // the first TLS handshake.
      certificate.AssertAccessiblePrivateKey();

      return new WebHostBuilder()
        .UseKestrel((context, options) =>
                    {
                      // Binding to IPAddress.Loopback means only processes on the same machine can
                      // connect.
                      options.Listen(IPAddress.Loopback, port,
                                      listenOptions =>
                                      {
                                        // SslProtocols.None leaves the protocol choice to the
                                        // operating system. Client certificates are requested but
                                        // optional, and the callback passes every one through the
                                        // handshake, so controllers that need a certificate check
                                        // it themselves through
                                        // ClientCertificateAuthorizationService.
                                        listenOptions.UseHttps(new HttpsConnectionAdapterOptions()
                                                               {
                                                                 SslProtocols = SslProtocols.None,
                                                                 ServerCertificate = certificate,
                                                                 ClientCertificateMode = ClientCertificateMode.AllowCertificate,
                                                                 CheckCertificateRevocation = false,
                                                                 ClientCertificateValidation = ((certificate2, chain, arg3) => true)
                                                               });
                                      });
                    })
        .UseStartup<Startup>()
        .Build();
    }
  }
}
