// Part of the pen stand-in (see Program.cs): what the pen has stored, kept as files in a folder.
//   excerpts\<name>.txt        an excerpt; its id is the file name
//   recordings\<name>.<ext>    a recording (any file but .txt); its id is the file name
//   recordings\<name>.txt      the recording's transcript, when it has one
//   words.json                 the words, a JSON array of WordData ("id", "word", "translation",
//                              "word_language", "translation_language"); an entry without an id
//                              gets its position, counting from 1
// Modify times are the files' last write times in Unix seconds.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WpsCommon;

namespace PenDevice
{
    internal class ContentFolder
    {
        private readonly string excerpts;
        private readonly string recordings;
        private readonly string words;

        public ContentFolder(string root)
        {
            excerpts = Directory.CreateDirectory(Path.Combine(root, "excerpts")).FullName;
            recordings = Directory.CreateDirectory(Path.Combine(root, "recordings")).FullName;
            words = Path.Combine(root, "words.json");
        }

        public List<ListFileResponse> List(ResoueceType type, long afterModifyTime)
        {
            var list = new List<ListFileResponse>();
            if (type == ResoueceType.Vocabulary)
            {
                foreach (WordData word in ReadWords())
                    list.Add(new ListFileResponse { Id = word.Id, ModifyTime = word.ModifyTime, FileName = word.Word, HasTextContnet = 1 });
            }
            else
            {
                bool isExcerpt = type == ResoueceType.Excerpt;
                foreach (string file in Directory.GetFiles(isExcerpt ? excerpts : recordings))
                {
                    if (!isExcerpt && IsTranscript(file))
                        continue;
                    string name = Path.GetFileName(file);
                    int hasText = isExcerpt || File.Exists(Transcript(file)) ? 1 : 0;
                    list.Add(new ListFileResponse { Id = name, ModifyTime = ModifyTime(file), FileName = name, HasTextContnet = hasText });
                }
            }
            return list.FindAll(x => x.ModifyTime > afterModifyTime);
        }

        public List<ResourceBase> Data(List<GetResourceDataRequest> requests)
        {
            var result = new List<ResourceBase>();
            foreach (GetResourceDataRequest request in requests)
            {
                if (request.Type == ResoueceType.Vocabulary)
                {
                    result.Add(ReadWords().First(x => x.Id == request.Id));
                }
                else if (request.Type == ResoueceType.Excerpt)
                {
                    string file = Find(excerpts, request.Id);
                    result.Add(new ExcerptData
                    {
                        DataType = request.Type,
                        Id = request.Id,
                        ModifyTime = ModifyTime(file),
                        Title = Path.GetFileNameWithoutExtension(file),
                        FileName = Path.GetFileName(file),
                        Content = File.ReadAllText(file)
                    });
                }
                else
                {
                    string file = Find(recordings, request.Id);
                    string transcript = Transcript(file);
                    bool hasText = File.Exists(transcript);
                    result.Add(new RecordData
                    {
                        DataType = request.Type,
                        Id = request.Id,
                        ModifyTime = ModifyTime(file),
                        FileName = Path.GetFileName(file),
                        Content = hasText ? File.ReadAllText(transcript) : "",
                        ContentFileName = hasText ? Path.GetFileName(transcript) : null
                    });
                }
            }
            return result;
        }

        public byte[] Recording(string id)
        {
            return File.ReadAllBytes(Find(recordings, id));
        }

        /// <summary>
        /// Deletes every item with one of the ids, of any type; a recording goes with its transcript.
        /// </summary>
        public void Delete(List<string> ids)
        {
            foreach (string id in ids)
            {
                File.Delete(Path.Combine(excerpts, Path.GetFileName(id)));
                string recording = Path.Combine(recordings, Path.GetFileName(id));
                if (!IsTranscript(recording) && File.Exists(recording))
                {
                    File.Delete(recording);
                    File.Delete(Transcript(recording));
                }
            }
            List<WordData> list = ReadWords();
            if (list.RemoveAll(x => ids.Contains(x.Id)) > 0)
                File.WriteAllText(words, JsonConvert.SerializeObject(list, Formatting.Indented));
        }

        private List<WordData> ReadWords()
        {
            if (!File.Exists(words))
                return new List<WordData>();
            List<WordData> list = JsonConvert.DeserializeObject<List<WordData>>(File.ReadAllText(words)) ?? new List<WordData>();
            for (int i = 0; i < list.Count; i++)
            {
                list[i].DataType = ResoueceType.Vocabulary;
                list[i].Id = list[i].Id ?? (i + 1).ToString();
                list[i].ModifyTime = ModifyTime(words);
            }
            return list;
        }

        /// <summary>
        /// The file of an id, kept inside the folder; a missing one throws, which the pen answers
        /// with DATA_READ_ERROR.
        /// </summary>
        private static string Find(string folder, string id)
        {
            string file = Path.Combine(folder, Path.GetFileName(id));
            if (!File.Exists(file))
                throw new FileNotFoundException("No such item: " + id);
            return file;
        }

        private static bool IsTranscript(string file)
        {
            return string.Equals(Path.GetExtension(file), ".txt", StringComparison.OrdinalIgnoreCase);
        }

        private static string Transcript(string recording)
        {
            return Path.ChangeExtension(recording, ".txt");
        }

        private static long ModifyTime(string file)
        {
            return new DateTimeOffset(File.GetLastWriteTimeUtc(file)).ToUnixTimeSeconds();
        }
    }
}
