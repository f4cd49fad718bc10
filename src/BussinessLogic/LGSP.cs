using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.APIGateway.Admin.BussinessLogic;

public class GetTinhHuyenResponse
{
    public string Ma { get; set; }
    public string Ten { get; set; }
}

public class GetNhomDuLieuResponse
{
    public int Id { get; set; }
    public string Ten { get; set; }
}

public class GetMauDichVuResponse
{
    public int Id { get; set; }
    public string Ten { get; set; }
}

public class DangKyCungCapDichVuRequest
{
    public Guid? ApplicationId { get; set; }
    public string MaTinh { get; set; }
    public string MaHuyen { get; set; }
    public int? NhomDuLieuId { get; set; }
    public int? MauDichVuId { get; set; }
}

public class DangKyCungCapDichVuResponse
{
    public string MaDangKy { get; set; }
    public string TrangThai { get; set; }
}

public interface ILGSPHandler
{
    Task<string> GetToken();
    Task<List<GetTinhHuyenResponse>> GetTinh();
    Task<List<GetTinhHuyenResponse>> GetHuyen(string matinh);
    Task<List<GetNhomDuLieuResponse>> GetNhomDuLieuByLinhVuc(int idlinhvuc);
    Task<List<GetMauDichVuResponse>> GetMauDichVuByNhomDuLieu(int nhomdulieu_id);
    Task<DangKyCungCapDichVuResponse> DangKyCungCapDichVuTheoUngDung(DangKyCungCapDichVuRequest request);
    Task<DangKyCungCapDichVuResponse> DangKyCungCapDichVuTheoDichVu(List<Guid> apiIds);
}
