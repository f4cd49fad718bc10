/*
 * Exposes lookup and registration endpoints under lgsp by handing each request straight to an
 * injected ILGSPHandler, which does all the work. The read routes return a token, tinh and huyen
 * lists, nhom du lieu by linh vuc, and mau dich vu by nhom du lieu. Two POST routes register
 * service provision, either for one application or for a list of API ids. The controller keeps no
 * state of its own besides the handler reference.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.Common.Responses;
using GALREVAN.Framework.ApiUtils.Controllers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GALREVAN.APIGateway.Admin.BussinessLogic;

namespace GALREVAN.APIGateway.Admin.Controllers
{
    [ApiController]
    [Route("lgsp")]
    public class LGSPController : ApiControllerBase
    {
        private readonly ILGSPHandler _handler;
        public LGSPController
        (
            ILGSPHandler handler,
            ILogger<LGSPController> logger
        )
            : base(logger)
        {
            _handler = handler;
        }

        [HttpGet]
        [Route("token")]
        public async Task<string> GetToken() {
            return await _handler.GetToken();
        }

        [HttpGet]
        [Route("tinh")]
        public async Task<List<GetTinhHuyenResponse>> GetTinh() {
            return await _handler.GetTinh();
        }

        [HttpGet]
        [Route("huyen")]
        public async Task<List<GetTinhHuyenResponse>> GetHuyen(string matinh) {
            return await _handler.GetHuyen(matinh);
        }

        [HttpGet]
        [Route("nhom-du-lieu")]
        public async Task<List<GetNhomDuLieuResponse>> GetNhomDuLieuByLinhVuc(int idlinhvuc)
        {
            return await _handler.GetNhomDuLieuByLinhVuc(idlinhvuc);
        }

        [HttpGet]
        [Route("mau-dich-vu")]
        public async Task<List<GetMauDichVuResponse>> GetMauDichVuByNhomDuLieu(int nhomdulieu_id)
        {
            return await _handler.GetMauDichVuByNhomDuLieu(nhomdulieu_id);
        }

        [HttpPost]
        [Route("dang-ky-cung-cap-dich-vu/ung-dung")]
        public async Task<DangKyCungCapDichVuResponse> DangKyCungCapDichVu(Guid appId, [FromBody] DangKyCungCapDichVuRequest model)
        {
            // The appId query value is only a fallback, so an ApplicationId already in the body
            // wins: a body id X sent with ?appId=Y still registers X.
            if (!model.ApplicationId.HasValue)
            {
                model.ApplicationId = appId;
            }
            return await _handler.DangKyCungCapDichVuTheoUngDung(model);
        }
        
        [HttpPost]
        [Route("dang-ky-cung-cap-dich-vu/dich-vu")]
        public async Task<DangKyCungCapDichVuResponse> DangKyCungCapDichVu([FromBody] DangKyDichVu model)
        {
            return await _handler.DangKyCungCapDichVuTheoDichVu(model.ListApiIds);
        }
    }
    /// <summary>
    /// Request body for the per-API registration route; its ListApiIds list is the only value that
    /// route passes on to the handler.
    /// </summary>
    public class DangKyDichVu
    {
        public List<Guid> ListApiIds { get; set; }
    }
}
