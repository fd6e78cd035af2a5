using System;
using System.IO;
using System.Xml.Serialization;
namespace EventRental
{
    public sealed class SeasonStore:IDisposable
    {
        readonly XmlSerializer xml=new XmlSerializer(typeof(Season));
        readonly string path;FileStream lease;bool recovered;
        public string Message{get;private set;}="";
        /// <summary>
        /// Without a lease Message explains why, and Save writes nothing.
        /// </summary>
        public SeasonStore(string directory){path=Path.Combine(directory,"seizoen.xml");
            try{Directory.CreateDirectory(directory);
                // The lease rejects only a second copy of the game; it never serializes saves.
                lease=new FileStream(path+".lock",FileMode.OpenOrCreate,FileAccess.ReadWrite,FileShare.None);
            }catch(IOException){Message="Opslaan niet beschikbaar. Controleer of het spel al openstaat.";
            }catch(UnauthorizedAccessException){Message="Deze map geeft geen schrijftoegang voor je seizoen.";}
        }
        public Season Load()
        {
            // A file that exists but cannot be read marks recovery, so the next save does not
            // rotate it into the backup.
            if(File.Exists(path)){Season saved=Read(path);if(saved!=null)return saved;recovered=true;}
            // A valid previous file is a restart source, not an acknowledged newer save.
            Season backup=Read(path+".bak");if(backup!=null)return backup;
            // Start a new season and write it to disk straight away.
            Season first=Season.New(Environment.TickCount);Save(first);return first;
        }
        Season Read(string source)
        {
            if(!File.Exists(source))return null;
            try{using(FileStream stream=File.OpenRead(source)){var settings=new System.Xml.XmlReaderSettings{
                    DtdProcessing=System.Xml.DtdProcessing.Prohibit,MaxCharactersInDocument=4000000};
                using(var reader=System.Xml.XmlReader.Create(stream,settings)){var s=(Season)xml.Deserialize(reader);
                // Version 1, day 1 to 14, three-slot arrays, and every job kit with at least one
                // item and none negative. Anything else counts as no save.
                if(s.Version!=1||s.Day<1||s.Day>Season.LastDay||s.Stock==null||s.Stock.Length!=3
                   ||s.Broken==null||s.Broken.Length!=3||s.Jobs==null||s.Journal==null
                   ||s.Jobs.Exists(j=>j==null||j.Kit==null||j.Kit.Length!=3||
                       !Array.Exists(j.Kit,q=>q>0)||
                       Array.Exists(j.Kit,q=>q<0)||j.Loaded==null||j.Loaded.Length!=3||
                       string.IsNullOrEmpty(j.Client)||string.IsNullOrEmpty(j.Title)))return null;
                return s;}}}
            catch(InvalidOperationException){return null;}catch(IOException){return null;}
            catch(System.Xml.XmlException){return null;}
        }
        public void Save(Season game)
        {
            if(lease==null)return;
            try
            {
                // The new save goes to a temporary file first and is flushed to disk, so a failed
                // write leaves the current save untouched.
                using(FileStream stream=new FileStream(path+".tmp",FileMode.Create,FileAccess.Write,FileShare.None)){
                    xml.Serialize(stream,game);stream.Flush(true);}
                if(File.Exists(path))
                    // After recovering from a damaged save, keep the valid backup instead of replacing it.
                    File.Replace(path+".tmp",path,recovered?null:path+".bak");
                else File.Move(path+".tmp",path);
                // After a successful write, later saves rotate the backup again.
                recovered=false;Message="";
            }catch(IOException){Message="Opslaan mislukt. Controleer de opslagruimte.";
            }catch(UnauthorizedAccessException){Message="Opslaan mislukt. Controleer de schrijfrechten.";}
        }
        /// <summary>
        /// Releasing the lease lets another copy of the game open this folder.
        /// </summary>
        public void Dispose(){if(lease!=null){lease.Dispose();lease=null;}}
        public static string WindowsDirectory()
        {
            string appData=Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(appData,"Ixleno","Event Rental Tycoon");
        }
        // Opens the Garage slot below an older save folder and moves a valid save from that
        // folder into it once, without writing a new season during detection.
        public static SeasonStore OpenGarage(string previousDirectory)
        {
            SeasonStore store=new SeasonStore(Path.Combine(previousDirectory,"Garage"));
            // Copy only when this slot holds the lock and has no save of its own.
            if(store.lease!=null&&!File.Exists(store.path)&&!File.Exists(store.path+".bak"))
            {
                string old=Path.Combine(previousDirectory,"seizoen.xml");
                // Falls back to the old backup when the old main save is missing or invalid.
                Season saved=store.Read(old)??store.Read(old+".bak");
                // If nothing valid is found nothing is written, and Load will start a new season
                // later.
                if(saved!=null)store.Save(saved);
            }
            return store;
        }
    }
}
