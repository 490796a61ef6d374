// Stand-in for the program's web API, which can't be had here: the schools from schools.json,
// registrations and the reading progress of each profile, kept in memory. Prints each request
// with its answer.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using EvreNix.DTO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Stubs.WebApi
{
    public class SchoolServer
    {
        public class SchoolProgram : School
        {
            public DateTime ProgramStartDate { get; set; }
            public DateTime ReminderTime { get; set; }
        }

        readonly List<SchoolProgram> _schools = JsonSerializer.Deserialize<List<SchoolProgram>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schools.json")));
        int _lastProfileId;

        /// <summary>The latest QuotesStatus of each profile.</summary>
        public ConcurrentDictionary<int, long> Progress { get; } = new ConcurrentDictionary<int, long>();

        public static WebApplication Create(string[] args, out SchoolServer server)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.ClearProviders();
            if (builder.Configuration["urls"] == null)
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            var app = builder.Build();
            var api = server = new SchoolServer();
            app.MapGet("/api/school/getall", () => Answer("GET school/getall", null, api._schools.Select(s => new School { Id = s.Id, Name = s.Name }).ToList()));
            app.MapPost("/api/user/register", (Registration registration) => Answer("POST user/register", registration, api.Register(registration)));
            app.MapPost("/api/user/reportprogress", (Status status) =>
            {
                api.Progress[status.ProfileId] = status.QuotesStatus;
                return Answer("POST user/reportprogress", status, status);
            });
            return app;
        }

        RegistrationResult Register(Registration registration)
        {
            var errors = new List<string>();
            var school = _schools.FirstOrDefault(s => s.Id == registration.SchoolId);
            if (school == null)
                errors.Add("The school does not exist.");
            if (string.IsNullOrWhiteSpace(registration.Name))
                errors.Add("A name is required.");
            if (string.IsNullOrWhiteSpace(registration.Email))
                errors.Add("An e-mail address is required.");
            if (errors.Count > 0)
                return new RegistrationResult { Success = false, Errors = errors };
            return new RegistrationResult
            {
                Success = true,
                ProfileId = Interlocked.Increment(ref _lastProfileId),
                ProgramStartDate = school.ProgramStartDate,
                ReminderTime = school.ReminderTime,
            };
        }

        static IResult Answer(string request, object body, object answer)
        {
            Console.WriteLine(request + (body == null ? "" : " " + JsonSerializer.Serialize(body)) + " -> " + JsonSerializer.Serialize(answer));
            return Results.Json(answer);
        }
    }
}
