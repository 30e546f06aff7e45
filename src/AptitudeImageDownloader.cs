/*
 * Loads chart images for a level's precursory items into spritesDictionary as raw PNG bytes, one
 * entry per distinct stemId. Each image is first read from a cached file under the data directory
 * named from the level id and stemId; a missing file, or one whose first bytes do not match
 * pngIdentifier, is downloaded through MetricsApiUtils and written back to that file. Public float
 * counters let a caller show progress while the coroutine runs. The first failure calls one of two
 * callbacks and stops the loop.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using GameCommon;
using GameCommon.Aptitude;
using GameMetricsApi;
using JetBrains.Annotations;
using UnityEngine;

public class AptitudeImageDownloader : MonoBehaviour
{
    public const string IMAGES_SUB_DIRECTORY = "aptitude_images";
    /// <summary>
    /// Both counters are floats, so a caller can divide them directly to get a fraction.
    /// </summary>
    public float currentImageBeingDownloaded { get; private set; }
    public float totalImagesToDownload { get; private set; }
    
    /// <summary>
    /// Keyed by stemId and replaced on every download call, so earlier results are dropped.
    /// </summary>
    public Dictionary<int, byte[]> spritesDictionary;
    /// <summary>
    /// Gives a path of the form folder/levelId_stemId.png, so each level and chart pair has its own
    /// cached file.
    /// </summary>
    private readonly string IMAGE_FILE_PATH_FORMAT = Path.Combine("{0}", "{1}_{2}.png");
    private const string WRITE_ERROR_MESSAGE = "Error writing image at: {0}, with error: {1}";

    //A png is generally has the first 8 bytes set with a certain value
    //This can be used to verify a file is a valid PNG, alternatively,
    //it can be used to verify if our response is valid
    private static readonly byte[] pngIdentifier = new byte[]{ 137, 80, 78, 71, 13, 10, 26, 10 };
    public IEnumerator DownloadImagesForPrecursoryItems(Dictionary<int, NumericalReasoningChart> precursoryItems, string levelId, IAPI api, Action onResponseError, Action onConnectivityError)
    {
        spritesDictionary = new Dictionary<int, byte[]>();
        AptitudeImageResponse response = null;
        InitialiseProgress(precursoryItems);

        foreach (var item in precursoryItems)
        {
            // Several items can share one chart, so a stemId already loaded is skipped.
            if (spritesDictionary.ContainsKey(item.Value.stemId))
            {
                continue;
            }

            var baseFolderPath = DeviceUtils.GetDataDirectory(IMAGES_SUB_DIRECTORY);
            var filePath = String.Format(IMAGE_FILE_PATH_FORMAT, baseFolderPath, levelId, item.Value.stemId);

            var file = GetFileIfAlreadyExists(filePath);
            var fileIsValidPNG = AreBytesValidPNG(file);

            byte[] responseBytes;
            if (file == null || !fileIsValidPNG)
            {
                yield return StartCoroutine(
                    MetricsApiUtils.DownloadAptitudeImageFromURL(api, item.Value, imageResponse => { response = imageResponse; })
                );

                // After a connectivity error the loop stops; the entries loaded so far stay in the
                // dictionary until the next call rebuilds it.
                if(response.type == BaseAptitudeResponse.Type.ConnectivityError)
                {
                    onConnectivityError();
                    break;
                }

                // Any of these ends the loop with a response error; the bytes are written to the
                // cache file before the PNG check, so a rejected file is read, rejected and
                // downloaded again on the next call.
                if (response.type == BaseAptitudeResponse.Type.CriticalServerError 
                    || response.bytes == null
                    || !SaveToFileSystem(response.bytes, filePath)
                    || !AreBytesValidPNG(response.bytes))
                {
                    onResponseError();
                    break;
                }
                responseBytes = response.bytes;
            }
            else
            {
                responseBytes = file;
            }

            // Counts only stems actually stored, whether read from disk or downloaded.
            currentImageBeingDownloaded++;
            spritesDictionary[item.Value.stemId] = responseBytes;
        }
    }

    private void InitialiseProgress(Dictionary<int, NumericalReasoningChart> precursoryItems)
    {
        // The total counts distinct charts, not items; 5 items spread over 2 charts gives 2.
        var distinctStemIds = new HashSet<int>();

        totalImagesToDownload = 0;
        currentImageBeingDownloaded = 0;
        
        foreach(var item in precursoryItems)
        {
            distinctStemIds.Add(item.Value.stemId);
        }

        totalImagesToDownload = distinctStemIds.Count;
    }

    /// <summary>
    /// Returns false for null or too-short input and checks only the leading bytes against
    /// pngIdentifier.
    /// </summary>
    private static bool AreBytesValidPNG(byte[] bytes = null)
    {
        if (bytes == null || bytes.Length < pngIdentifier.Length)
        {
            return false;
        }

        for (var i = 0; i < pngIdentifier.Length; i++)
        {
            if (pngIdentifier[i] != bytes[i])
            {
                return false;
            }
        }
        
        return true;
    }

    [CanBeNull]
    private byte[] GetFileIfAlreadyExists(string filePath)
    {
        // Returns null when no file exists; exceptions from reading an existing file are not
        // caught here.
        if (File.Exists(filePath))
        {
            return File.ReadAllBytes(filePath);
        }

        return null;
    }

    /// <summary>
    /// Save image bytes to file, mainly used to cache the file's and prevent future re-downloads.
    /// </summary>
    /// <param name="imageBytes"></param>
    /// <param name="filePath"></param>
    /// <returns>if writing to filesystem was successful </returns>
    private bool SaveToFileSystem(byte[] imageBytes, string filePath)
    {
        //Most of the file writing handling can be found documented here: https://docs.microsoft.com/en-us/dotnet/api/system.io.file.writeallbytes?view=netframework-4.8
        try
        {
            // Returns false after logging for the three caught exception types; any other
            // exception propagates to the caller.
            File.WriteAllBytes(filePath, imageBytes);
            return true;
        }
        catch (UnauthorizedAccessException e)
        {
            Debug.LogErrorFormat(WRITE_ERROR_MESSAGE, filePath, e.Message);
        }
        catch (IOException e)
        {
            Debug.LogErrorFormat(WRITE_ERROR_MESSAGE, filePath, e.Message);
        }
        catch (System.IO.IsolatedStorage.IsolatedStorageException e)
        {
            Debug.LogErrorFormat(WRITE_ERROR_MESSAGE, filePath, e.Message);
        }
        
        return false;
    }
}
