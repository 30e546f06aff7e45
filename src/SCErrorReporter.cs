using System.Collections;
using System.Collections.Generic;
using System.IO;
using GameCommon;
using UnityEngine;

/// <summary>
/// Sends every logged error and exception to the error-report store. Reports that cannot be sent
/// for lack of a connection are kept in files and sent again when the reporter next starts.
/// </summary>
public class SCErrorReporter : MonoBehaviour {

    private const string REPORTS_SUB_DIRECTORY = "error_reports";

    /// <summary>
    /// DSN of the error-report store; set it before the first use of instance.
    /// </summary>
    public static string dsn = "https://4f1c2e8a9b7d4e61:7d2a91c0e5b34f88@errors.studio.example/1";

    private static SCErrorReporter reporter;

    private SentryClient client;

    public static SCErrorReporter instance {
        get {
            if (!reporter) {
                var reporterObject = new GameObject("SCErrorReporter");
                DontDestroyOnLoad(reporterObject);
                reporter = reporterObject.AddComponent<SCErrorReporter>();
            }
            return reporter;
        }
    }

    public void Awake() {
        client = new SentryClient(dsn);
        Application.logMessageReceived += OnLogMessage;
    }

    public void Start() {
        StartCoroutine(ResendSavedReports());
    }

    public void OnDestroy() {
        Application.logMessageReceived -= OnLogMessage;
    }

    public void SetSessionInfo(string playerKey, string sessionKeys) {
        client.SetUserContext(sessionKeys, playerKey);
    }

    private void OnLogMessage(string message, string stackTrace, LogType type) {
        if (!this) {
            Application.logMessageReceived -= OnLogMessage;
            return;
        }

        if (type == LogType.Error || type == LogType.Exception) {
            StartCoroutine(SendOrSave(client.Build(message, stackTrace)));
        }
    }

    private IEnumerator SendOrSave(ErrorReport report) {
        ErrorReportFailure? failure = null;
        yield return StartCoroutine(client.Send(report, (reason, detail) => failure = reason));

        if (failure == ErrorReportFailure.LOCAL_SYSTEM_ERROR) {
            string path = Path.Combine(DeviceUtils.GetDataDirectory(REPORTS_SUB_DIRECTORY), System.Guid.NewGuid().ToString("N") + ".json");
            using (FileStream file = File.Create(path)) {
                client.WriteToStream(report, file);
            }
        }
    }

    /// <summary>
    /// Sends each saved report file and deletes it, stopping at the first connection failure.
    /// </summary>
    private IEnumerator ResendSavedReports() {
        foreach (string path in Directory.GetFiles(DeviceUtils.GetDataDirectory(REPORTS_SUB_DIRECTORY))) {
            ErrorReportFailure? failure = null;

            using (FileStream file = File.OpenRead(path)) {
                IEnumerator<ErrorReport> reports = client.ReadFromStream(file);
                while (failure != ErrorReportFailure.LOCAL_SYSTEM_ERROR && reports.MoveNext()) {
                    yield return StartCoroutine(client.Send(reports.Current, (reason, detail) => failure = reason));
                }
            }

            if (failure == ErrorReportFailure.LOCAL_SYSTEM_ERROR) {
                yield break;
            }
            File.Delete(path);
        }
    }
}
