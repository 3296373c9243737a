/*
 * Writes text, PNG images and 16-bit PCM WAV audio to disk, logging failures and reporting them as
 * false or an empty path instead of throwing. Images are copied through a temporary render texture
 * into a new readable Texture2D before PNG encoding. GetPath picks the target folder, appends the
 * product name and creates the folder if needed. Audio reserves a 44-byte placeholder and appends
 * the sample data. It then seeks back to fill in the header, whose size fields depend on the final
 * stream length.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.AddressableAssets;

public static class FileSaveSystem
{
    /// <summary>
    /// 44 bytes is the header WriteHeader writes: 12 for RIFF/size/WAVE, 24 for the fmt chunk and 8
    /// for the data chunk ID and size.
    /// </summary>
    private const int HEADER_SIZE = 44;

    public static bool WriteFile(string path, string fileName, string data)
    {
        string filePath = path;

        // The directory is created outside the try, so a failure here propagates to the caller
        // instead of returning false.
        if (!Directory.Exists(filePath))
            Directory.CreateDirectory(filePath);

        // This is plain concatenation with no separator. "C:/Saves/" + "a.json" works, but
        // "C:/Saves" + "a.json" gives "C:/Savesa.json", so path must end with a separator.
        filePath += fileName;

        try
        {
            File.WriteAllText(filePath, data);
            return true;
        }
        catch (Exception e)
        {
            string errorInfo = "File Write Error\n" + e.Message;
            Debug.LogError(errorInfo);
            return false;
        }
    }
    public static void SaveImageToDirectory(AssetReferenceTexture2D Texture, string fileName = "", Action<string> onComplete = null, Environment.SpecialFolder folder = Environment.SpecialFolder.MyDocuments)
    {
        // WaitForCompletion blocks until the addressable load finishes, and the handle is released
        // only at the end, after the callback.
        var text = Texture.LoadAssetAsync<Texture2D>();
        var texture = text.WaitForCompletion();

        // Blitting into a render texture and reading it back gives a CPU-side copy that can be
        // PNG-encoded even when the source texture is not readable.
        RenderTexture tempRT = RenderTexture.GetTemporary(texture.width, texture.height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Linear);

        Graphics.Blit(texture, tempRT);

        // ReadPixels reads from whichever render texture is active, so tempRT is made active and
        // the previous one is restored afterwards.
        RenderTexture previous = RenderTexture.active;
        RenderTexture.active = tempRT;

        Texture2D readableTexture = new Texture2D(texture.width, texture.height);
        readableTexture.ReadPixels(new Rect(0, 0, tempRT.width, tempRT.height), 0, 0);
        readableTexture.Apply();

        RenderTexture.active = previous;
        RenderTexture.ReleaseTemporary(tempRT);

        string path = "";
        string fullFolderPath = GetPath(folder);
        try
        {
            byte[] data = readableTexture.EncodeToPNG();
            // With an empty fileName and a texture named "Sky", the file becomes
            // "<Documents>/<productName>/Sky.png".
            var fullFileName = fileName == "" ? "/" + texture.name + ".png" : "/" + fileName + ".png";
            // path is assigned while the arguments are evaluated, before WriteAllBytes runs, so it
            // is already set if the write throws.
            File.WriteAllBytes(path = fullFolderPath + fullFileName, data);
        }
        catch (Exception e)
        {
            string errorInfo = "File Write Error\n" + e.Message;
            // This resets the path assigned in the try, so the callback receives "" whenever the
            // write failed.
            path = "";
            Debug.LogError(errorInfo);
        }

        // The callback runs before the addressable handle is released.
        if (onComplete != null)
            onComplete?.Invoke(path);
 
        Addressables.Release(text);
    }
    /// <summary>
    /// This runs the same blit, read-back and encode steps on an already loaded texture, and
    /// reports success as a bool instead of through a callback.
    /// </summary>
    public static bool SaveImageToDirectory(Texture2D saveTexture, string fileName = "", Environment.SpecialFolder folder = Environment.SpecialFolder.MyDocuments)
    {
        RenderTexture tempRT = RenderTexture.GetTemporary(saveTexture.width, saveTexture.height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Linear);

        Graphics.Blit(saveTexture, tempRT);

        RenderTexture previous = RenderTexture.active;
        RenderTexture.active = tempRT;

        Texture2D readableTexture = new Texture2D(saveTexture.width, saveTexture.height);
        readableTexture.ReadPixels(new Rect(0, 0, tempRT.width, tempRT.height), 0, 0);
        readableTexture.Apply();

        RenderTexture.active = previous;
        RenderTexture.ReleaseTemporary(tempRT);

        bool result;
        string fullFolderPath = GetPath(folder);
        try
        {
            byte[] data = readableTexture.EncodeToPNG();
            var fullFileName = fileName == "" ? "/" + saveTexture.name + ".png" : "/" + fileName + ".png";
            File.WriteAllBytes(fullFolderPath + fullFileName, data);
            result = true;
        }
        catch (Exception e)
        {
            string errorInfo = "File Write Error\n" + e.Message;
            result = false;
            Debug.LogError(errorInfo);
        }
        return result;
    }
    public static bool SaveAudioToDirectory(AudioClip clip, string fileName = "", Environment.SpecialFolder folder = Environment.SpecialFolder.MyDocuments)
    {
        bool result;
        string path = GetPath(folder);
        try
        {
            // An empty fileName uses the clip's name. The using block disposes the stream even
            // when conversion or header writing throws.
            using (FileStream fileStream = fileName == "" ? CreateEmpty(path + "/" + clip.name + ".mp3") : CreateEmpty(path + "/" + fileName + ".mp3"))
            {
                // The order matters: WriteHeader derives the RIFF size from fileStream.Length, so
                // all sample bytes must already be written.
                ConvertAndWrite(fileStream, clip);
                WriteHeader(fileStream, clip);
                result = true;
            }
        }
        catch (Exception e)
        {
            Debug.LogError("File Write Error\n" + e.Message);
            result = false;
        }
        return result;
    }
    private static string GetPath(Environment.SpecialFolder folder)
    {
        // On the macOS player, "Documents" is appended to the special folder path before the
        // product-name folder is added.
        string specialDirectory = Environment.GetFolderPath(folder);
        if (folder == Environment.SpecialFolder.MyDocuments && Application.platform == RuntimePlatform.OSXPlayer)
            specialDirectory = Path.Combine(specialDirectory, "Documents");
        string subDirectory = Application.productName;
        string fullPath = Path.Combine(specialDirectory, subDirectory);
        if (!System.IO.Directory.Exists(fullPath))
        {
            System.IO.Directory.CreateDirectory(fullPath);
        }
        return fullPath;
    }
    private static FileStream CreateEmpty(string filepath)
    {
        // FileMode.Create truncates an existing file, and the 44 zero bytes hold the place where
        // WriteHeader later writes.
        var fileStream = new FileStream(filepath, FileMode.Create);
        byte emptyByte = new byte();
        for (int i = 0; i < HEADER_SIZE; i++) //preparing the header
        {
            fileStream.WriteByte(emptyByte);
        }
        return fileStream;
    }
    /// <summary>
    /// clip.samples counts frames per channel, so this buffer holds clip.samples * clip.channels
    /// values. Each float in -1..1 is scaled to a 16-bit value, e.g. 0.5 becomes 16383, written as
    /// 2 bytes in platform byte order.
    /// </summary>
    private static void ConvertAndWrite(FileStream fileStream, AudioClip clip)
    {
        var samples = new float[clip.samples * clip.channels];
        clip.GetData(samples, 0);
        Int16[] intData = new Int16[samples.Length];
        //converting in 2 float[] steps to Int16[], //then Int16[] to Byte[]
        Byte[] bytesData = new Byte[samples.Length * 2];
        //bytesData array is twice the size of
        //dataSource array because a float converted in Int16 is 2 bytes.

        int rescaleFactor = 32767; //to convert float to Int16

        // Sample i lands at bytes 2i and 2i+1, keeping the channel interleaving that GetData
        // returned.
        for (int i = 0; i < samples.Length; i++)
        {
            intData[i] = (short)(samples[i] * rescaleFactor);
            Byte[] byteArr = new Byte[2];
            byteArr = BitConverter.GetBytes(intData[i]);
            byteArr.CopyTo(bytesData, i * 2);
        }
        fileStream.Write(bytesData, 0, bytesData.Length);
    }
    private static void WriteHeader(FileStream fileStream, AudioClip clip)
    {
        int hz = clip.frequency;
        int channels = clip.channels;
        int samples = clip.samples;

        // The header overwrites the 44 placeholder bytes at the start of the file.
        fileStream.Seek(0, SeekOrigin.Begin);

        Byte[] riff = System.Text.Encoding.UTF8.GetBytes("RIFF");
        fileStream.Write(riff, 0, 4);

        // The RIFF size excludes the 8 bytes of "RIFF" and this field. For one second of 44100 Hz
        // mono, the data is 88200 bytes, Length is 88244 and the size is 88236. Only the first 4
        // of the 8 bytes from the long are written.
        Byte[] chunkSize = BitConverter.GetBytes(fileStream.Length - 8);
        fileStream.Write(chunkSize, 0, 4);

        Byte[] wave = System.Text.Encoding.UTF8.GetBytes("WAVE");
        fileStream.Write(wave, 0, 4);

        Byte[] fmt = System.Text.Encoding.UTF8.GetBytes("fmt ");
        fileStream.Write(fmt, 0, 4);

        // 16 is the length of the fmt chunk body that follows, and format code 1 marks
        // uncompressed PCM.
        Byte[] subChunk1 = BitConverter.GetBytes(16);
        fileStream.Write(subChunk1, 0, 4);

        UInt16 one = 1;

        Byte[] audioFormat = BitConverter.GetBytes(one);
        fileStream.Write(audioFormat, 0, 2);

        // GetBytes on an int yields 4 bytes, and only the first 2 are written as the 16-bit
        // channel count.
        Byte[] numChannels = BitConverter.GetBytes(channels);
        fileStream.Write(numChannels, 0, 2);

        Byte[] sampleRate = BitConverter.GetBytes(hz);
        fileStream.Write(sampleRate, 0, 4);

        // At 2 bytes per sample, 44100 Hz stereo gives a byte rate of 176400 and a block align of
        // 4.
        Byte[] byteRate = BitConverter.GetBytes(hz * channels * 2);
        fileStream.Write(byteRate, 0, 4);

        UInt16 blockAlign = (ushort)(channels * 2);
        fileStream.Write(BitConverter.GetBytes(blockAlign), 0, 2);

        UInt16 bps = 16;
        Byte[] bitsPerSample = BitConverter.GetBytes(bps);
        fileStream.Write(bitsPerSample, 0, 2);

        Byte[] datastring = System.Text.Encoding.UTF8.GetBytes("data");
        fileStream.Write(datastring, 0, 4);

        // This matches the byte count ConvertAndWrite wrote: samples per channel × channels × 2.
        Byte[] subChunk2 = BitConverter.GetBytes(samples * channels * 2);
        fileStream.Write(subChunk2, 0, 4);
    }
}
