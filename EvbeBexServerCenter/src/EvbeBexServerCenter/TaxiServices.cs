/*
 * Holds a tree of countries, regions and taxi services and fills it either from the server or from
 * a copy cached on the device. Init downloads a compressed XML document and loads it. Parse builds
 * the static TaxiServices and TaxiRegions lists from that document, and Store writes the document
 * to a file in the app data folder. Load later reads that file back and runs the same Parse. Both
 * paths pass the document through the instance field _xml, which is set before Parse and cleared
 * afterwards. Normalize filters the static region list by the running mode, and Abort can cancel a
 * download from another thread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using NorviVik;
using MelneRia;
using WelviRex.Exceptions;
using WelviRex.Center.Enums;

namespace EvbeBexServerCenter
{
    /// <summary>
    /// Коллекция элементов службы такси
    /// </summary>
    public class TaxiServicesList
    {
        /// <summary>
        /// Countries is created here and never replaced, so Clear only empties it.
        /// </summary>
        public TaxiServicesList()
        {
            Countries = new List<Country>();
        }

        /// <summary>
        /// Страны и коллекция географических регионов со списком служб такси
        /// </summary>
        public List<Country> Countries { get; }

        /// <summary>
        /// Очистка памяти
        /// </summary>
        public void Clear()
        {
            Countries?.Clear();
        }
    }

    /// <summary>
    /// Страна и коллекция географических регионов
    /// </summary>
    public class Country
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Filled by Parse, which removes a country again when none of its regions has a service.
        /// </summary>
        public List<Region> Regions { get; set; } 

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Географический регион и коллекция служб такси
    /// регион может распространяться на несколько областей, районов, городов
    /// </summary>
    public class Region
    {
        /// <summary>
        /// Copies the parent country's Id, so a region taken from the flat TaxiRegions list still
        /// knows its country.
        /// </summary>
        public string CountryId { get; set; }
        public GPScoordinates GPScenter { get; set; }
        public string Name { get; set; }  
        public string Description { get; set; }
        public List<TaxiService> Services { get; set; }
        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Элемент службы такси
    /// Положения коллекции зачитываются из xml-файла, который формируется на сервере разработчика
    /// </summary>
    public class TaxiService
    {
        /// <summary>
        /// Уникальный идентификатор
        /// </summary>
        public Guid Id { get; set; }
        /// <summary>
        /// URL адрес собственного сервера
        /// </summary>
        public string ServerAddress { get; set; }
        /// <summary>
        /// Kept as the raw attribute text, without parsing it as a number.
        /// </summary>
        public string ServerPort { get; set; }
        /// <summary>
        /// Короткое имя, локализовано
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Описание, локализовано
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Относительный путь к логотипу сервиса
        /// </summary>
        public string LogoPath { get; set; }
        /// <summary>
        /// URL сайта службы такси для размещения клиентского запроса
        /// </summary>
        public string ClientURL { get; set; }
        /// <summary>
        /// Список телефонов службы такси
        /// </summary>
        public List<Phone> Phones { get; set; }

        /// <summary>
        /// Служба доступна в рабочем режиме
        /// </summary>
        public bool WorkMode { get; set; }

        /// <summary>
        /// Служба доступна в тестовом режиме
        /// </summary>
        public bool TestingMode { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// GPS координаты и радиус
    /// </summary>
    public class GPScoordinates
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>
        /// Defined treats a point as set only when both latitude and longitude are at least
        /// GeoDataPrecision in absolute value. A point at 0,0, which Parse produces for a missing
        /// GPScenter, is therefore undefined.
        /// </summary>
        public double Radius { get; set; }
        /// <summary>
        /// Координаты определены
        /// </summary>
        public bool Defined => Math.Abs(Latitude) >= WelviRex.Constants.GeoDataPrecision && Math.Abs(Longitude) >= WelviRex.Constants.GeoDataPrecision;

    }

    /// <summary>
    /// Элемент списка телефонов со списком номеров
    /// </summary>
    public class Phone
    {
        /// <summary>
        /// Провайдер
        /// </summary>
        public string Provider { get; set; }
        /// <summary>
        /// Номер(а через ',') телефона, возможно не корректный
        /// </summary>
        public string Numbers { get; set; }
    }


    /// <summary>
    /// The lists this class builds are static, so every instance and every later Parse read and
    /// replace the same shared data.
    /// </summary>
    public class BradeLinServices
    {
        private Request _request;
        private XDocument _xml;

        /// <summary>
        /// Assigned at the start of each Parse, before its tree is built.
        /// </summary>
        public static TaxiServicesList TaxiServices { get; private set; }
        /// <summary>
        /// A flat list of every region from all countries, sorted by name. Normalize replaces it
        /// with a copy filtered by mode.
        /// </summary>
        public static List<Region> TaxiRegions { get; private set; }

        /// <summary>
        /// Неиспользуемый параметр для запросов с сервера - обмануть кэш-сервера
        /// </summary>
        private static string NoCache
        {
            // The tick count changes on every call, so each request URL differs and no cache
            // between client and server can serve an old reply.
            get { return "randomseed="+DateTime.Now.Ticks; }
        }


        /// <summary>
        /// Загрузка (и разбор) XML документа службы такси с сервера разработчика
        /// Из-за ошибок чтения и разбора возможно появление исключений ServerError и NetworkError
        /// Метод вызывает сетевые функции из вызывающего контекста
        /// </summary>
        public void Init()
        {
            //засекаем время старта
            var startTime = DateTime.Now;
            //заказ на сервер с сжатием
            _request = new Request(Commands.GetResourceCompressed.ToString(), "BradeLinServices&"+NoCache);
            //с посылкой заказа
            _request.Invoke();

            //получение результата
            using (var res = _request.GetResult())
            {
                //декомпрессируем сообщение
                using (var mem = CompressionUtils.Decompress(res))
                {
                    //имеется возможность принудительно прервать текущий запрос
                    lock (this)
                    {
                        // Cleared under the same lock that Abort takes, so once the reply is in
                        // hand a concurrent Abort has nothing to cancel.
                        _request = null;
                    }

                    //ошибка декомпрессирования
                    if (mem == null)
                        throw new ServerError();

                    //InvalidCastException, XmlException
                    //преобразуем в документ со списком сервисов
                    _xml = XDocument.Load(mem);
                }
            }

            //разбираем XML-документ
            Parse();

            //запоминаем его в файле
            Store();

            //больше документ не нужен
            _xml = null;

            //засекаем время окончания
            var endTime = DateTime.Now;

            //операция длится не менее 2 секунд
            if (endTime >= startTime)
            {
                // Pads the whole call to at least two seconds, and the check above skips this when
                // the clock moved backwards. Because the seconds are truncated, 0.7 s elapsed
                // gives a sleep of (2 - 0) * 1000 = 2000 ms and ends near 2.7 s, while 1.5 s
                // elapsed gives 1000 ms and ends near 2.5 s.
                if ((endTime - startTime).TotalSeconds < 2)
                {
                    Platform.ThreadSleep((2 - (int)(endTime - startTime).TotalSeconds) * 1000);
                }
            }
        }

        /// <summary>
        /// Досрочно прерывает процесс, если он имеется
        /// </summary>
        public void Abort()
        {
            // Uses the same lock as Init, so Abort either cancels the request before Init clears
            // it or finds it already null.
            lock (this)
            {
                if(_request != null)
                {
                    _request.Abort();
                    _request = null;
                }
            }
        }

        /// <summary>
        /// Очистка памяти после работы с сервисами
        /// </summary>
        public static void Clear()
        {
            // Empties the static lists in place, so the list objects stay assigned.
            TaxiServices?.Clear();
            TaxiRegions?.Clear();
        }

        /// <summary>
        /// Разбор XML-документа со списком служб такси
        /// Из-за ошибок чтения и разбора возможно появление исключения ServerError
        /// </summary>
        private void Parse()
        {
            // Any failure inside is turned into ServerError by the catch blocks at the end.
            // Examples are a Description with neither the current nor the default language (First
            // throws), an unreadable GUID or a number that will not parse.
            try
            {
                //корневой элемент
                //обязателен
                if (_xml?.Root == null)
                    throw new ServerError();

                //начинаем с корневого элемента
                var root = _xml.Root;

                //имя пространства имен
                XNamespace ns = root.Name?.Namespace;

                //имя атрибута, отвечающего за язык
                var lang = NorviVik.Platform.Language.ToString();
                // Names come from an attribute called name followed by the language value and fall
                // back to the default language's attribute. Descriptions come from Description
                // elements matched by their lang attribute, ignoring case.
                var defaultLang = WelviRex.Constants.DefaultLanguage.ToString();

                var nameAttribute = $"name{NorviVik.Platform.Language}";
                var defaultNameAttribute = $"name{WelviRex.Constants.DefaultLanguage}";

                // A new list is built on every call and replaces the static list from any earlier
                // Parse.
                TaxiServices = new TaxiServicesList();

                //перебор элементов с именем Country
                //обязателен
                foreach (var country in root.Descendants(ns + "Country"))
                {
                    // Added before its regions are read, and removed below if none of them keeps a
                    // service.
                    Country cn = new Country();
                    TaxiServices.Countries.Add(cn);

                    //'id' атрибут страны
                    cn.Id = country.Attribute("id")?.Value;

                    //'name' атрибут для выбранного языка или для языка по умолчанию
                    cn.Name = country.Attribute(nameAttribute)?.Value ?? country.Attribute(defaultNameAttribute)?.Value;

                    //список регионов
                    cn.Regions = new List<Region>();

                    //перебор элементов с именем Region
                    //обязателен
                    foreach (var region in country.Descendants(ns + "Region"))
                    {
                        //перевод региона
                        var trs = region.Descendants(ns + "Description");
                        // Regions are found with Descendants, so they are taken at any depth under
                        // the country. The description uses the current language when present and
                        // otherwise the default one.
                        Region rn = new Region
                        {
                            CountryId = cn.Id,
                            //'name' атрибут для выбранного языка или для языка по умолчанию
                            Name = region.Attribute(nameAttribute)?.Value ?? region.Attribute(defaultNameAttribute)?.Value,
                            Description = trs.FirstOrDefault(e => string.Equals(e.Attribute("lang")?.Value, lang, StringComparison.OrdinalIgnoreCase))?.Value ??
                                          trs.First(e => string.Equals(e.Attribute("lang")?.Value, defaultLang, StringComparison.OrdinalIgnoreCase)).Value
                        };
                        cn.Regions.Add(rn);

                        //список служб такси
                        rn.Services = new List<TaxiService>();

                        //координаты центра
                        var gps = region.Element(ns + "GPScenter");
                        rn.GPScenter = new GPScoordinates
                        {
                            Latitude = Convert.ToDouble(gps?.Attribute("latitude")?.Value.Replace(',', '.'), CultureInfo.InvariantCulture),
                            Longitude = Convert.ToDouble(gps?.Attribute("longitude")?.Value.Replace(',', '.'), CultureInfo.InvariantCulture),
                            Radius = Convert.ToDouble(gps?.Attribute("radius")?.Value.Replace(',', '.'), CultureInfo.InvariantCulture)
                        };

                        //перебор элементов с именем Service
                        //один региона может иметь несколько сервисов
                        //может не быть ни одного сервиса - в случае, если ещё пока не отмечен ни один
                        foreach (var service in region.Descendants(ns + "Service"))
                        {
                            //при отсутствии - сервис доступен в обоих режимах
                            bool testingMode = true, workMode = true;
                            // A testing attribute limits the service to one mode: true means
                            // testing only and false means work only. Without the attribute, or
                            // with a value that does not parse, the service is in both modes.
                            var atr = service.Attribute("testing");
                            if (atr != null)
                            {
                                if (bool.TryParse(atr.Value, out bool val))
                                {
                                    testingMode = val;
                                    workMode = !val;
                                }
                            }

                            var client = service.Element(ns + "Client");
                            //перевод службы
                            var strs = service.Descendants(ns + "Description");

                            // A missing or malformed id makes the Guid constructor throw, which
                            // fails the whole Parse. Phones with blank numbers are dropped.
                            rn.Services.Add(new TaxiService
                            {
                                Id = new Guid(service.Attribute("id")?.Value),
                                //'name' атрибут для выбранного языка или для языка по умолчанию
                                Name = service.Attribute(nameAttribute)?.Value ?? service.Attribute(defaultNameAttribute)?.Value,
                                Description = strs.FirstOrDefault(e => string.Equals(e.Attribute("lang")?.Value, lang, StringComparison.OrdinalIgnoreCase))?.Value ?? strs.First(e => string.Equals(e.Attribute("lang")?.Value, defaultLang, StringComparison.OrdinalIgnoreCase)).Value,
                                ServerAddress = service.Element(ns + "Server")?.Attribute("address")?.Value,
                                ServerPort = service.Element(ns + "Server")?.Attribute("port")?.Value,
                                LogoPath = service.Element(ns + "Logo")?.Attribute("image")?.Value,
                                ClientURL = client?.Attribute("url")?.Value,
                                WorkMode = workMode,
                                TestingMode = testingMode,
                                Phones = new List<Phone>(service.Descendants(ns + "Phone").Select(x => new Phone { Provider = x.Attribute("provider")?.Value, Numbers = x.Attribute("numbers")?.Value }).Where(x => !string.IsNullOrWhiteSpace(x.Numbers)))
                            });

                        }//Service

                        //если хотя бы 1 сервис введен
                        if (rn.Services.Count > 0)
                        {
                            //сортируем их по именам
                            rn.Services.Sort((x, y) => string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase));
                        }
                        else
                        {
                            //удаляем регион, для которого ещё не введен ни один сервис
                            cn.Regions.Remove(rn);
                        }
                    }//Region

                    //если ни один регион не имеет сервисов
                    if (cn.Regions.Count <= 0)
                    {
                        //удаляем страну без регионов
                        TaxiServices.Countries.Remove(cn);
                    }
                }//Country

                //документ без стран с регионами со службами бессмысленен
                if (TaxiServices.Countries.Count <= 0)
                    throw new ServerError();

                //формируем общий список регионов
                TaxiRegions = TaxiServices.Countries.Where(x => x?.Regions?.Count > 0).SelectMany(x => x.Regions).ToList();
                //документ без регионов без служб бессмысленен
                if (TaxiRegions == null || TaxiRegions.Count <= 0)
                    throw new ServerError();

                //сортировка регионов по именам
                TaxiRegions.Sort((x, y) => string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase));
            }
            //эти исключения пропускаем без изменения
            catch (ServerError)
            {
                // Rethrown unchanged so that the catch-all below does not wrap it again.
                throw;
            }

            //остальные - меняем на ServerError
            catch
            {
                // Every other exception becomes ServerError, so callers of Init and Load see only
                // this type from parsing.
                throw new ServerError();
            }
        }

        /// <summary>
        /// Надо лишь раз при старте программы - удаляем сервисы с неактуальным статусом
        /// </summary>
        public static void Normalize()
        {
            // Keeps only the services marked for the current mode, then only the regions that
            // still have services. Countries in TaxiServices are not filtered, but they share
            // these region objects, so their regions' Services lists are replaced too.
            if (TaxiRegions == null || TaxiRegions.Count <= 0)
                return;

            foreach (var region in TaxiRegions)
            {
                region.Services = region.Services?.Where(y => NorviVik.Constants.TestingMode ? y.TestingMode : y.WorkMode)?.ToList();
            }

            TaxiRegions = TaxiRegions?.Where(x => x.Services?.Count > 0)?.ToList();

        }

        /// <summary>
        /// Сохранение XML-документа в файле из памяти
        /// </summary>
        private void Store()
        {
            //имя файла сохранения
            var file = Platform.PathCombine(Platform.AppDataFolder, "TaxiServices.xml");

            //документ пуст
            if (_xml?.Root == null)
            {
                //удаляем файл
                try
                {
                    Platform.FileDelete(file);
                }
                catch{ }
                return;
            }

            //формируем массив байтов из XML-документа
            byte[] newBytes;
            // Serialised as indented UTF-8 so the bytes can be compared with the file's content
            // below. ToArray follows Flush, so the writer's buffered output is included.
            using (var mem = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(mem, new XmlWriterSettings { Encoding = System.Text.Encoding.UTF8, Indent = true }))
                {
                    _xml.WriteTo(writer);
                    writer.Flush();
                    newBytes = mem.ToArray();
                }                
            }

            //получаем XML-файл из файла, если он имеется
            byte[] oldBytes;
            try
            {
                // A missing or unreadable file counts as different, so the new document is
                // written.
                oldBytes = Platform.FileExists(file) ? Platform.FileReadAllBytes(file) : null;
            }
            catch
            {
                oldBytes = null;
            }

            //XML-файл имеется и он такой же как и был
            if (oldBytes != null && oldBytes.SequenceEqual(newBytes))
                return;

            //записываем XML-файл
            try
            {
                // When the write fails, the partial file is deleted so that Load does not parse a
                // broken copy.
                Platform.FileWriteAllBytes(file, newBytes);
            }
            catch
            {
                //при ошибке записи в файл - удаляем файл
                try
                {
                    Platform.FileDelete(file);
                }
                catch { }
            }
        }

        /// <summary>
        /// Загрузка сохраненного ранее в файле документа со списком служб из файла и его разбор
        /// </summary>
        public bool Load()
        {
            //имя файла со списком служб
            var file = Platform.PathCombine(Platform.AppDataFolder, "TaxiServices.xml");

            // Any failure in reading, loading or parsing deletes the cached file and returns
            // false, so the next start does not meet the same broken copy. True means the static
            // lists were rebuilt.
            try
            {
                //загружаем файл
                string str;
                try
                {
                    str = Platform.FileExists(file) ? Platform.FileReadAllText(file) : null;
                }
                catch
                {
                    str = null;
                }

                // A missing, unreadable or blank file returns false and deletes nothing.
                if (string.IsNullOrWhiteSpace(str))
                    return false;

                // The text is written back into a memory stream with the StreamWriter's default
                // UTF-8 encoding and rewound before XDocument.Load reads it.
                using (var mem = new MemoryStream())
                {
                    //формируем поток для загрузкиXML-файла со списком
                    using (var writer = new StreamWriter(mem))
                    {
                        writer.Write(str);
                        writer.Flush();
                        mem.Seek(0, SeekOrigin.Begin);
                        _xml = XDocument.Load(mem);
                    }
                }

                //разбор XML-документа со списком служб такси
                Parse();

                //документ больше не нужен
                _xml = null;

                return true;
            }
            catch
            {
                //при ошибке раборта документа - удаляем файл
                try
                {
                    Platform.FileDelete(file);
                }
                catch { }

                return false;
            }
        }
    }
}
