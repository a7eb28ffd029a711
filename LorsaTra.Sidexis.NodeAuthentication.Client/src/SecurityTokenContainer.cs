/*
 * Holds an access token, a refresh token and a validity period, and reads age from a stopwatch the
 * caller supplies.
 */
namespace LorsaTra.Sidexis.NodeAuthentication.Client
{
    using System;
    using System.Diagnostics;

    internal sealed class SecurityTokenContainer
    {
        private readonly Stopwatch _age;

        internal SecurityTokenContainer(string accessToken, string refreshToken, TimeSpan validityPeriod,
            Stopwatch age)
        {
            this._age = age;
            AccessToken = accessToken;
            RefreshToken = refreshToken;
            ValidityPeriod = validityPeriod;
        }

        public string AccessToken { get; }

        public string RefreshToken { get; }

        /// <summary>
        /// This is read from the stopwatch on each access. It stays zero unless the caller starts
        /// the stopwatch.
        /// </summary>
        public TimeSpan Age => _age.Elapsed;

        public TimeSpan ValidityPeriod { get; }
    }
}
