/*
 * Lists an employee's emergency contacts and adds, updates or deletes one by id; each change
 * returns the affected record.
 */
using portal.DTOs;
using portal.Models;

public interface IEmergencyContactService {
    Task<List<EmergencyContactInfo>> GetAllEmergencyContactInfoByEmployeeId(int employeeId);
    Task<EmergencyContactInfo> AddEmergencyContactInfo(CreateEmergencyContactInfoDTO dto);
    Task<EmergencyContactInfo> DeleteEmergencyContactInfoAsync(int id);
    Task<EmergencyContactInfo> UpdateEmergencyContactInfo(int id, UpdateEmergencyContactInfoDTO dto);
}
