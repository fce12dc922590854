/*
 * Serves three REST routes: a login route that exchanges credentials for a token, a GET probe, and
 * a POST that accepts a batch of measurements. When the Kestrel config turns authentication on,
 * both measurement routes need a Token header that the injected authenticator accepts; otherwise
 * they answer 401. An accepted batch may first be written to a log file. It is then passed to the
 * event carrier on a background task, so the response does not wait for subscribers.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Braroro.Elvovia.Libs.Serialization;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.DalneRa.Config;
using Braroro.Elvovia.TC.Omnia.DalneRa.Rest.Models;

namespace Braroro.Elvovia.TC.Omnia.DalneRa.Rest.Controllers
{
    #region Using Directives

    #endregion

    /// <summary>
    ///     Update Measurements.
    /// </summary>
    public class MeasurementController : Controller
    {
        #region Constants

        /// <summary>
        /// This is the request header that must carry the access token on the measurement routes
        /// when authentication is on.
        /// </summary>
        private const string TokenKey = "Token";

        #endregion

        #region Fields

        private readonly IKestrelConfig config;
        private readonly IEventCarrier eventCarrier;
        private readonly IRestAuthentication restAuthentication;
        private readonly IJsonSerializer jsonSerializer;

        /// <summary>
        /// The lock is static because MVC creates a controller per request. A single shared lock is
        /// needed to order writes to the one log file.
        /// </summary>
        private static readonly object LogResponseFileLock = new object();

        #endregion

        #region Constructors

        /// <summary>
        ///     Ctor.
        /// </summary>
        /// <param name="eventCarrier">Event Carrier to send events to subscribers.</param>
        public MeasurementController(IKestrelConfig config,
                                     IEventCarrier eventCarrier,
                                     IRestAuthentication restAuthentication,
                                     IJsonSerializer jsonSerializer)
        {
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.eventCarrier = eventCarrier ?? throw new ArgumentNullException(nameof(eventCarrier));
            this.restAuthentication = restAuthentication ?? throw new ArgumentNullException(nameof(restAuthentication));
            this.jsonSerializer = jsonSerializer ?? throw new ArgumentNullException(nameof(jsonSerializer));
        }

        #endregion

        #region Public Methods

        [HttpPost]
        [Route("api/login")]
        [Consumes("application/json")]
        [ProducesResponseType(typeof(AuthenticationToken), 200)]
        public IActionResult PostLogin([FromBody] AuthenticationCredentials credentials)
        {
            // With authentication off, any caller gets 200 and an empty token, with Token null and
            // ExpiresIn 0.
            if (!config.UseAuthentication)
            {
                return Ok(new AuthenticationToken());
            }

            // A missing or unreadable body binds no credentials.
            if (credentials == null)
            {
                return BadRequest();
            }

            // A null result and a token that is null or empty both count as a rejected login and
            // give 401.
            AuthenticationToken authenticationToken = restAuthentication.Authenticate(credentials);
            if (string.IsNullOrEmpty(authenticationToken?.Token))
            {
                Logger.Warn($"User '{credentials.Username}' login not valid");
                return StatusCode(401);
            }

            Logger.Debug($"User '{credentials.Username}' login successfull");
            return Ok(authenticationToken);
        }

        [HttpGet]
        [Route("api/measurements")]
        [ProducesResponseType(typeof(string), 200)]
        public IActionResult GetMeasurement()
        {
            // With authentication off, the probe answers anyone. With it on, it uses the same two
            // checks as PostMeasurement.
            if (config.UseAuthentication)
            {
                // A missing header is rejected here, without calling the authenticator.
                if (!Request.Headers.ContainsKey(TokenKey))
                {
                    return StatusCode(401);
                }

                // If the header holds several values, the implicit StringValues conversion joins
                // them with commas into one string before the check.
                if (!restAuthentication.CheckAuthentication(Request.Headers[TokenKey]))
                {
                    return StatusCode(401);
                }
            }

            return Ok("API Works");
        }

        /// <summary>
        ///     Write incoming measurements to the carrier.
        /// </summary>
        [HttpPost]
        [Route("api/measurements")]
        [Consumes("application/json")]
        [ProducesResponseType(typeof(DaltavanMeasurement), 200)]
        public IActionResult PostMeasurement(string token, [FromBody] IList<DaltavanMeasurement> measurements)
        {
            // Authentication is checked before the body, so an unauthorised caller gets 401 even
            // when the body is missing or invalid.
            if (config.UseAuthentication)
            {
                if (!Request.Headers.ContainsKey(TokenKey))
                {
                    return StatusCode(401);
                }

                if (!restAuthentication.CheckAuthentication(Request.Headers[TokenKey]))
                {
                    return StatusCode(401);
                }
            }

            // A missing or unreadable body binds no list.
            if (measurements == null)
            {
                return BadRequest();
            }

            // An empty list is not rejected: it logs 0 and is still logged to file and forwarded
            // to the carrier.
            Logger.Info($"Received {measurements.Count} Measurements");

            // A null or empty path turns file logging off.
            if (!string.IsNullOrEmpty(this.config.LogResponseFile))
            {
                // The log file is overwritten with each batch, so it only keeps the latest one.
                // Requests run at the same time write it one after another.
                lock (LogResponseFileLock)
                {
                    this.jsonSerializer.SerializeFile(this.config.LogResponseFile, measurements, JsonFormat.Indented);
                }
            }

            // The task is not awaited, so the 200 below is sent before subscribers run. Their
            // exceptions are caught and logged and never reach the client.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try
                {
                    this.eventCarrier.OnDataInbound(measurements);
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            });

            // The 200 only confirms receipt. It says nothing about whether subscribers processed
            // the batch.
            return Ok();
        }

        #endregion
    }
}
