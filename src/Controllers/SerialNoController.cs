/*
 * Serves serial-number data: additional fields with their definitions and allowed values, unit of
 * measure, quality-control fields, detail lists by article type, and parts. Most endpoints forward
 * route or query values to WebTicketLib and return its result unchanged. The summary and multi-id
 * detail endpoints combine several library calls into one response.
 */
using ACS.Radix.Interface;
using ACS.Radix.Interface.Common;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using WebTicketing.API.Lib;
using WebTicketing.API.Models;

namespace WebTicketing.API.Controllers
{
    [Authorize]
    public class SerialNoController : ApiController
    {
        [HttpGet]
        [Route("api/serialno/{id}/additional")]
        public IHttpActionResult GetAdditionalFields(string id)
        {
            List<Zusatzfelder> additionalFields = WebTicketLib.GetSerialNumberAdditionalFields(id);

            return Ok(additionalFields);
        }

        [HttpGet]
        [Route("api/serialno/{id}/additionaldef")]
        public IHttpActionResult GetAdditionalFieldDefinitions(string id)
        {
            List<Zusatzfelderdefinition> additionalFields = WebTicketLib.GetSerialNumberAdditionalFieldDefinitions(id);

            return Ok(additionalFields);
        }

        [HttpGet]
        [Route("api/serialno/{id}/additionalsummary")]
        public IHttpActionResult GetAdditionalFieldSummary(string id)
        {
            List<AdditionalFieldVm> result = new List<AdditionalFieldVm>();

            List<Zusatzfelderdefinition> definitionsList = WebTicketLib.GetSerialNumberAdditionalFieldDefinitions(id);
            List<Zusatzfelder> fieldList = WebTicketLib.GetSerialNumberAdditionalFields(id);

            // Produces exactly one row per definition. Stored values without a matching definition
            // are dropped. For example, definitions A and B with only A stored yield A with its
            // value and B with a blank one.
            foreach (var def in definitionsList)
            {
                // FirstOrDefault keeps the first stored value when several share a definition id.
                var value = fieldList.Where(p => p.Zusatzfelderdefinition.ZusFeldDefId == def.ZusFeldDefId).FirstOrDefault();
                // A missing value becomes an empty Zusatzfelder, so clients always receive a value
                // object.
                value = value ?? new Zusatzfelder();

                result.Add(new AdditionalFieldVm
                {
                    AdditionalFieldDefinition = def,
                    AdditionalFieldValue = value
                });

            }

            return Ok(result);
        }

        [HttpPost]
        [Route("api/serialno/{id}/additional")]
        public IHttpActionResult SetAdditionalFields(string id, List<Zusatzfelder> additionalFields)
        {
            // The field list comes from the request body and the serial number id from the route.
            WebTicketLib.SaveSnAdditionalFields(additionalFields, id);

            return Ok();
        }

        [HttpGet]
        [Route("api/serialno/additionalvalues/{zusfeldDefId}")]
        public IHttpActionResult GetAdditionalFieldsValues(string zusfeldDefId)
        {
            List<Zusatzfelderdefinitiondetail> addValues = WebTicketLib.GetSerialNumberAdditionalFieldValues(zusfeldDefId);

            return Ok(addValues);

        }

        [HttpGet]
        [Route("api/serialno/{id}/getum/{lang}")]
        public IHttpActionResult GetUnitOfMesurment(string id, string lang)
        {
            Masseinheiten unitOfMeasurement = WebTicketLib.GetUnitOfMesurment(id, lang);

            return Ok(unitOfMeasurement);
        }


        [HttpGet]
        [Route("api/serialno/qualityControlsAdditional/{lang}")]
        public IHttpActionResult GetQcAdditionalFields([FromUri] List<string> serialNoIds, string lang)
        {
            List<QualityControlsAdditionalFields> result = WebTicketLib.GetQualityControlsAdditionalFields(serialNoIds, lang);

            return Ok(result);
        }

        [HttpGet]
        [Route("api/serialno/detailList/{snId}/{snType}")]
        public IHttpActionResult GetSnDetailList(string snId, int snType)
        {
            // The int is cast to SNDetArtikelTyp without checking that it is a defined member.
            SNDetArtikelTyp type = (SNDetArtikelTyp)snType;

            List<SeriennummerDetail> detailList = WebTicketLib.GetSerialNumberDetailList(snId, type);

            return Ok(detailList);
        }

        [HttpGet]
        [Route("api/serialno/detailsList/{snType}")]
        public IHttpActionResult GetSnDetailsList([FromUri] List<string> snIds, int snType)
        {
            // Queries each id in turn and concatenates the results in input order. Null or empty
            // lists are skipped, so ids without details add nothing.
            List<SeriennummerDetail> result = new List<SeriennummerDetail>();

            SNDetArtikelTyp type = (SNDetArtikelTyp)snType;


            foreach (var snId in snIds)
            {
                List<SeriennummerDetail> detailList = WebTicketLib.GetSerialNumberDetailList(snId, type);

                if (detailList != null && detailList.Count > 0)
                {
                    result.AddRange(detailList);
                }
            }


            return Ok(result);
        }

        [HttpGet]
        [Route("api/serialno/parts/count/{snId}")]
        public IHttpActionResult GetSnPartsCount(string snId)
        {
            // The count is returned as a bare integer body.
            int count = WebTicketLib.GetSnPartsCount(snId);

            return Ok(count);
        }

        [HttpGet]
        [Route("api/serialno/parts/list/{snId}")]
        public IHttpActionResult GetSnParts(string snId)
        {
            SerialNoParts parts = WebTicketLib.GetSnParts(snId);


            return Ok(parts);
        }

        /// <summary>
        /// Uses HTTP DELETE with the detail id in the route.
        /// </summary>
        [HttpDelete]
        [Route("api/serialno/parts/delete/{snDetId}")]
        public IHttpActionResult DeleteSnPart(string snDetId)
        {
            WebTicketLib.DeleteSnPart(snDetId);
            return Ok();

        }

        [HttpPost]
        [Route("api/serialno/parts")]
        public IHttpActionResult SetSnPart(SnDetails part)
        {
            // SnDetails is bound from the request body and handed to the library as is.
            WebTicketLib.SetSnPart(part);
            return Ok();

        }




    }
}
