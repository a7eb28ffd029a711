/*
 * Lets a subclass of HttpClient see and change each request sent through it. A private delegating
 * handler is placed in front of the given handler, and its SendAsync calls back into the client's
 * OnSendAsync. By default OnSendAsync forwards through DoSendAsync to the handler's base
 * SendAsync, which passes the request to the inner handler. The constructor also walks the handler
 * chain to expose the HttpClientHandler at its end.
 */
namespace LorsaTra.Sidexis.NodeAuthentication.Client
{
    using System;
    using System.ComponentModel;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public class InterceptingHttpClient : HttpClient
    {
        private delegate Task<HttpResponseMessage> SenderDelegate(HttpRequestMessage request, CancellationToken cancellationToken);

        private readonly InterceptionDelegatingHandler _handler;

        protected HttpClientHandler ClientHandler { get; }

        public InterceptingHttpClient() : this(new HttpClientHandler())
        {
        }

        public InterceptingHttpClient(HttpMessageHandler handler) : this(new InterceptionDelegatingHandler(handler))
        {
        }

        private InterceptingHttpClient(InterceptionDelegatingHandler handler) : base(handler)
        {
            this._handler = handler;
            // This is set right after base construction, and the handler's SendAsync invokes this
            // delegate, so it must be in place before any request is sent.
            handler.InterceptionHandler = OnSendAsync;
            // Throws InvalidOperationException when the chain does not end in an
            // HttpClientHandler, so an unsupported terminal handler fails at construction rather
            // than later.
            ClientHandler = this.GetHttpClientHandler(handler);
        }

        protected virtual Task<HttpResponseMessage> OnSendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            DoSendAsync(request, cancellationToken);

        protected virtual Task<HttpResponseMessage> DoSendAsync(HttpRequestMessage request,
            CancellationToken cancellationToken) =>
            this._handler.DoSendAsync(request, cancellationToken);

        private HttpClientHandler GetHttpClientHandler(HttpMessageHandler handler)
        {
            if (handler is DelegatingHandler delegatingHandler)
            {
                // Recurses through each DelegatingHandler's InnerHandler until a non-delegating
                // handler is reached.
                return GetHttpClientHandler(delegatingHandler.InnerHandler);
            }

            if (handler is HttpClientHandler httpClientHandler)
            {
                return httpClientHandler;
            }

            throw new InvalidOperationException($"Unknown message handler used (type='{handler.GetType().Name}').");
        }

        private sealed class InterceptionDelegatingHandler : DelegatingHandler
        {
            public InterceptionDelegatingHandler(HttpMessageHandler realHandler) : base(realHandler)
            {
            }

            public SenderDelegate InterceptionHandler { get; set; }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
                CancellationToken cancellationToken) =>
                this.InterceptionHandler.Invoke(request, cancellationToken);

            public Task<HttpResponseMessage> DoSendAsync(HttpRequestMessage request,
                CancellationToken cancellationToken) => base.SendAsync(request, cancellationToken);
        }
    }
}
